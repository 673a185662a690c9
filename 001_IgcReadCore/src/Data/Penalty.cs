/*
 * Pairs a penalty kind with an integer multiplier.
 */
using IgcReadCore.Enums;

namespace IgcReadCore.Data
{
    public class Penalty
    {
        public PenaltyCode PenaltyCode { get; set; }

        public int Multiplier { get; set; }
    }
}
