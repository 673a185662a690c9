/*
 * One logged position with its UTC time, its point and GPS altitude, its pressure altitude, ENL
 * and sequence index.
 */
using System;

namespace IgcReadCore.Data
{
    public class IgcFix
    {
        public int Index { get; set; }
        public DateTime TimeUTC { get; set; }
        public DateTime TimeLT
        {
            get
            {
                // Local time is UTC plus a fixed two hours.
                return TimeUTC.AddHours(2);
            }
        }
        public GlobalPoint Point { get; set; }
        public int PressureAltitude { get; set; }
        public int ENL { get; set; }

        public int Elevation { get; set; }
        public int AGL
        {
            get
            {
                // GPS altitude minus Elevation; for example, 1200 minus 300 gives 900.
                return this.Point.Altitude - this.Elevation;
            }
        }
    }
}
