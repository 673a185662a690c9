/*
 * A position in decimal degrees with an optional completion time that stays null until set.
 */
using System;

namespace IgcReadCore.Data
{
    public class TurnPoint
    {
        public DateTime? CompletionTime { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
