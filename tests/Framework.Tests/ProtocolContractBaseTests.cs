/*
 * Tests how ProtocolContractBase checks a code-to-value dictionary against the table each subclass
 * registers in its static constructor. The cases cover required and optional codes, null values,
 * exact types, unknown codes, per-subclass tables, duplicate registration and ErrorMessage before
 * and after validation.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zenlebex.Framework.ProtocolContract;

namespace Zenlebex.Framework.Tests {

    class LoginContract : ProtocolContractBase<LoginContract> {
        static LoginContract() {
            RegisterParameterInfo(1, typeof(string), "UserName");
            // With no name given, messages show the type followed by an empty name, as in
            // "Int32.".
            RegisterParameterInfo(2, typeof(int));
            RegisterParameterInfo(3, typeof(object), true);
            RegisterParameterInfo(4, typeof(long), "Token", true);
        }
    }

    class ChatContract : ProtocolContractBase<ChatContract> {
        static ChatContract() {
            RegisterParameterInfo(1, typeof(int));
        }
    }

    class DuplicateContract : ProtocolContractBase<DuplicateContract> {
        static DuplicateContract() {
            RegisterParameterInfo(1, typeof(int), "First");
            // Reusing code 1 throws inside the static constructor, so callers see it wrapped in a
            // TypeInitializationException.
            RegisterParameterInfo(1, typeof(int), "Second");
        }
    }

    public class ProtocolContractBaseTests {
        static LoginContract Login(params object[] codesAndValues) {
            var parameters = new Dictionary<byte, object>();
            // Arguments come as code, value pairs; an odd count would index past the end.
            for (var i = 0; i < codesAndValues.Length; i += 2) {
                parameters.Add(Convert.ToByte(codesAndValues[i]), codesAndValues[i + 1]);
            }
            return new LoginContract { Parameters = parameters };
        }

        [Fact]
        public void ValidatesAGoodSet() {
            var contract = Login(1, "ann", 2, 5);
            Assert.True(contract.TryValidateParameters());
            Assert.True(contract.IsValid);
        }

        [Fact]
        public void AcceptsNullReferencesPresentOptionalsAndUnknownCodes() {
            // Null passes for string code 1, and code 9, absent from the table, is accepted with
            // any value.
            Assert.True(Login(1, null, 2, 5, 3, new object(), 4, 7L, 9, 1.5).TryValidateParameters());
        }

        [Theory]
        [InlineData(2, 5)]
        [InlineData(1, "ann", 2, null)]
        [InlineData(1, "ann", 2, 5, 3, "derived from object")]
        public void RejectsMissingNullValueAndInexactTypes(params object[] codesAndValues) {
            var contract = Login(codesAndValues);
            Assert.False(contract.TryValidateParameters());
            Assert.False(contract.IsValid);
        }

        [Fact]
        public void NullParametersBecomeAnEmptySet() {
            var contract = new LoginContract();
            // Parameters was never set, so validation fails on the missing required codes and
            // leaves an empty dictionary.
            Assert.False(contract.TryValidateParameters());
            Assert.Empty(contract.Parameters);
        }

        [Fact]
        public void EachContractKeepsItsOwnTable() {
            Assert.True(new ChatContract { Parameters = new Dictionary<byte, object> { { 1, 5 } } }.TryValidateParameters());
            // The int 5 for code 1 passes ChatContract but fails LoginContract, whose code 1 is a
            // string.
            Assert.False(Login(1, 5, 2, 5).TryValidateParameters());
        }

        [Fact]
        public void RegisteringACodeTwiceThrows() {
            var error = Assert.Throws<TypeInitializationException>(() => new DuplicateContract());
            Assert.Equal("Duplicate parameter info! paramCode=1 name=Second _paramInfoTable.Count=1", error.InnerException.Message);
        }

        [Fact]
        public void ErrorMessageExplainsTheLastValidation() {
            var contract = Login(2, null, 4, 7);
            Assert.Equal("Hasn't validated! Call TryValidateParameters() first!", contract.ErrorMessage);

            contract.TryValidateParameters();
            // Missing code 1, null for int code 2 and int 7 for long code 4 each add one
            // NewLine-terminated line.
            Assert.Equal("Missing value 1 (String.UserName)" + Environment.NewLine
                + "Wrong parameter type 2 (Int32.): received null. " + Environment.NewLine
                + "Wrong parameter type 4 (Int64.Token): received Int32. " + Environment.NewLine, contract.ErrorMessage);

            contract.Parameters = new Dictionary<byte, object> { { 1, "ann" }, { 2, 5 } };
            contract.TryValidateParameters();
            // A fresh validation replaces the earlier messages with Ok.
            Assert.Equal("Ok", contract.ErrorMessage);
        }
    }
}
