/*
 * Registers typed, named parameter codes for a contract in its static constructor, with code 3
 * given an extra true flag. Main then validates two code-to-value sets and prints IsValid and
 * ErrorMessage for each.
 */
using System;
using System.Collections.Generic;
using Zenlebex.Framework.ProtocolContract;

namespace ContractExample {

    class MoveContract : ProtocolContractBase<MoveContract> {
        static MoveContract() {
            RegisterParameterInfo(1, typeof(int), "X");
            RegisterParameterInfo(2, typeof(int), "Y");
            RegisterParameterInfo(3, typeof(string), "Emote", true);
        }
    }

    class Program {
        static void Main() {
            Validate(new Dictionary<byte, object> { { 1, 10 }, { 2, 20 } });
            // Code 1 holds a long rather than an int, and required code 2 is missing.
            Validate(new Dictionary<byte, object> { { 1, 10L }, { 3, 5 } });
        }

        static void Validate(Dictionary<byte, object> parameters) {
            var contract = new MoveContract { Code = 7, Parameters = parameters };
            contract.TryValidateParameters();
            Console.WriteLine("IsValid: " + contract.IsValid);
            Console.WriteLine("ErrorMessage: " + contract.ErrorMessage);
        }
    }
}
