/*
 * Checks a byte-keyed parameter dictionary against a table of expected codes, exact types and
 * optionality, and reports which codes are missing or wrongly typed. Subclasses fill the table
 * through the static RegisterParameterInfo overloads. Static fields belong to each closed generic
 * type, so each T gets its own table. TryValidateParameters must run first: it records missing and
 * invalid codes in instance sets, and the ErrorMessage getter later formats them lazily through
 * BuildErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace Zenlebex.Framework.ProtocolContract {

    /// <summary>
    /// One registered expectation: the code, the exact runtime type required, whether absence is
    /// allowed, and a name used only in error text.
    /// </summary>
    internal class ParamInfo {
        public byte Code;
        public Type Type;
        public bool IsOptional;

        public string Name;
    }

    public abstract class ProtocolContractBase {
        public byte Code { get; set; }

        public Dictionary<byte, object> Parameters { get; set; }

        public short ReturnCode { get; set; }

        public abstract bool IsValid { get; }

        public abstract string ErrorMessage { get; }

        public abstract bool TryValidateParameters();
    }

    public abstract class ProtocolContractBase<T> : ProtocolContractBase
        where T : ProtocolContractBase {
        protected ProtocolContractBase() {}

        private bool _isValidated;

        private bool _isValid;
        /// <summary>
        /// Stays false until TryValidateParameters runs and every check passes.
        /// </summary>
        public sealed override bool IsValid { get { return _isValid; } }

        private string _errorMessage;
        public sealed override string ErrorMessage {
            get {
                // Null means no message has been built since the last validation, because
                // TryValidateParameters clears it each run.
                if (_errorMessage == null) {
                    BuildErrorMessage();
                }
                return _errorMessage;
            }
        }

        private static Dictionary<byte, ParamInfo> _paramInfoTable = new Dictionary<byte, ParamInfo>();

        protected static void RegisterParameterInfo(byte paramCode, Type type) {
            RegisterParameterInfo(paramCode, type, "", false);
        }

        protected static void RegisterParameterInfo(byte paramCode, Type type, string name) {
            RegisterParameterInfo(paramCode, type, name, false);
        }

        protected static void RegisterParameterInfo(byte paramCode, Type type, bool isOptional) {
            RegisterParameterInfo(paramCode, type, "", isOptional);
        }

        /// <summary>
        /// Throws on a repeated code rather than overwriting it, so registering the same code twice
        /// in one table fails at once.
        /// </summary>
        protected static void RegisterParameterInfo(byte paramCode, Type type, string name, bool isOptional) {
            if (_paramInfoTable.ContainsKey(paramCode))
            {
                throw new Exception("Duplicate parameter info! paramCode=" + paramCode + " name=" + (name ?? "") + " _paramInfoTable.Count=" + _paramInfoTable.Count);
            }
            _paramInfoTable.Add(paramCode, new ParamInfo() {
                Code = paramCode,
                Type = type,
                IsOptional = isOptional,
                Name = name
            });
        }

        readonly HashSet<byte> _missingParams = new HashSet<byte>();
        readonly HashSet<byte> _invalidParams = new HashSet<byte>();
        /// <summary>
        /// All state is reset first, so repeated calls report only on the current Parameters.
        /// </summary>
        public sealed override bool TryValidateParameters() {
            _isValidated = true;
            _errorMessage = null;
            _missingParams.Clear();
            _invalidParams.Clear();
            _isValid = true;

            // A null dictionary is treated as empty, so every required code ends up missing.
            if (Parameters == null) {
                Parameters = new Dictionary<byte, object>();
            }

            foreach (var pair in _paramInfoTable) {
                var paramCode = pair.Key;
                var paramInfo = pair.Value;

                object paramValue;
                if (paramInfo.IsOptional) {
                    if (!Parameters.TryGetValue(paramCode, out paramValue)) {
                        continue;
                    }
                }
                else {
                    if (!Parameters.TryGetValue(paramCode, out paramValue)) {
                        _missingParams.Add(paramCode);
                        continue;
                    }
                }

                // Null passes for reference types but fails for value types: null under
                // typeof(string) is accepted, null under typeof(int) is invalid.
                if (paramValue == null) {
                    if (paramInfo.Type.IsValueType) {
                        _invalidParams.Add(paramCode);
                    }
                }
                else if(paramValue.GetType() != paramInfo.Type) {
                    _invalidParams.Add(paramCode);
                }
            }

            if (_missingParams.Count != 0 || _invalidParams.Count != 0) {
                _isValid = false;
            }

            return _isValid;
        }

        private void BuildErrorMessage() {
            if (!_isValidated) {
                _errorMessage = "Hasn't validated! Call TryValidateParameters() first!";
                return;
            }
            // Validation passed, so the text is just "Ok" and the code sets are not read.
            if (IsValid) {
                _errorMessage = "Ok";
                return;
            }

            var stringBuilder = new StringBuilder();

            if (_missingParams.Count > 0) {
                foreach (var missingParamCode in _missingParams)
                {
                    var info = _paramInfoTable[missingParamCode];
                    // Arguments are code, type name, then name: code 3 named id of type String
                    // gives "Missing value 3 (String.id)".
                    stringBuilder.AppendFormat("Missing value {0} ({2}.{1})", info.Code, info.Name, info.Type.Name);
                    stringBuilder.AppendLine();
                }
            }

            if (_invalidParams.Count > 0) {
                foreach (var invalidParamCode in _invalidParams)
                {
                    var info = _paramInfoTable[invalidParamCode];
                    // Invalid codes were present at validation time, so this lookup finds them
                    // unless Parameters was changed afterwards.
                    var paramValue = Parameters[invalidParamCode];
                    stringBuilder.AppendFormat("Wrong parameter type {0} ({2}.{1}): received {3}. ", info.Code, info.Name, info.Type.Name, paramValue == null ? "null" : paramValue.GetType().Name);
                    stringBuilder.AppendLine();
                }
            }

            _errorMessage = stringBuilder.ToString();
        }
    }
}
