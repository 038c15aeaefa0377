/*
 * Reports the outcome of a chest action as one result byte, plus coins and, optionally, ability
 * counts and slot states.
 */
using System.Collections.Generic;
using QuaneRel.Common.Shared;

namespace QuaneRel.Operations.Master
{
    public class ChestOpenResponse
    {
        [DataMember(Code = 0)]
        public byte ResponseCode { get; set; }

        [DataMember(Code = 1)]
        public int Coins { get; set; }

        [DataMember(Code = 2, IsOptional = true)]
        public Dictionary<int, int> Abilities { get; set; }

        [DataMember(Code = 3, IsOptional = true)]
        public ChestSlotState[] SlotStates { get; set; }

        public ChestOpenResponseType Response
        {
            // Reads the byte as signed before casting to the enum, so a stored 255 comes back as
            // -1. This lets negative enum values fit in one byte.
            get { return (ChestOpenResponseType)(sbyte)ResponseCode; }
            // Goes through short and then byte, keeping the low eight bits: -1 becomes 255, which
            // the getter maps back to -1.
            set { ResponseCode = (byte)(short)value; }
        }

        public ChestOpenResponse(ChestOpenResponseType responseCode)
        {
            // Uses the same narrowing as the Response setter, so both ways of setting the code
            // store the same byte.
            ResponseCode = (byte)(short)responseCode;
        }

        public ChestOpenResponse(byte responseCode)
        {
            ResponseCode = responseCode;
        }

        public ChestOpenResponse()
        {
        }

        public override string ToString()
        {
            // Shows both the enum name and the raw byte, so an unknown code is still visible.
            return "ChestOpenResponse: Code " + Response + " (" + ResponseCode + ")";
        }
    }
}
