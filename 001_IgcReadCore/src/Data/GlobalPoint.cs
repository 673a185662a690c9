/*
 * Holds a geographic position as two Angle values plus an integer altitude in meters, built either
 * from Angle values or from decimal degrees. Ordering, equality and hashing all use only the two
 * angles, so two points that differ only in altitude compare as equal and hash alike. ToString
 * writes the absolute angles with hemisphere letters rather than signs.
 */
using System;
using System.Text;

namespace IgcReadCore.Data
{
[Serializable]
 public struct GlobalPoint : IComparable<GlobalPoint>
    {
        #region Constructors
        private Angle latitudeAngle;
        private Angle longitudeAngle;

        /// <summary>
        /// Meters; it takes no part in CompareTo, Equals or GetHashCode.
        /// </summary>
        private int altitude;

        /// <summary>
        /// Creates a new GlobalPoint.
        /// </summary>
        /// <param name="lat">Latitude.</param>
        /// <param name="lng">Longitude.</param>
        /// <param name="elv">Elevation (meters).</param>
        public GlobalPoint(Angle lat, Angle lng, int elv = 0)
        {
            this.latitudeAngle = lat;
            this.longitudeAngle = lng;
            this.altitude = elv;
        }

        /// <summary>
        /// Creates a new GlobalPoint.
        /// </summary>
        /// <param name="lat">Latitude in decimal degrees.</param>
        /// <param name="lng">Longitude in decimal degrees.</param>
        /// <param name="elv">Elevation.</param>
        public GlobalPoint(double lat, double lng, int elv = 0)
        {
            // Each decimal-degree value goes through the Angle constructor, and the Latitude and
            // Longitude properties read it back through Degrees.
            this.latitudeAngle = new Angle(lat);
            this.longitudeAngle = new Angle(lng);
            this.altitude = elv;
        }
        #endregion

        #region Public Properties       

        /// <summary>
        /// Latitude as an Angle.
        /// </summary>
        public Angle LatitudeAngle
        {
            get { return this.latitudeAngle; }
            set { this.latitudeAngle = value; }
        }
        /// <summary>
        /// Latitude in Decimal Degrees.
        /// </summary>
        public double Latitude
        {
            // Recomputed from the stored Angle on each read; there is no setter, so a caller moves
            // the point through LatitudeAngle.
            get { return this.latitudeAngle.Degrees; }
        }

        /// <summary>
        /// Longitude as an Angle.
        /// </summary>
        public Angle LongitudeAngle
        {
            get { return this.longitudeAngle; }
            set { this.longitudeAngle = value; }
        }
        /// <summary>
        /// Longitude in Decimal Degrees.
        /// </summary>
        public double Longitude
        {
            get { return this.longitudeAngle.Degrees; }
        }

        /// <summary>
        /// Gets or sets the elevation above sea level in meters.
        /// </summary>
        public int Altitude
        {
            get { return this.altitude; }
            set { this.altitude = value; }
        }



        #endregion

        #region Public Methods

        /// <summary>
        /// Orders by longitude first and looks at latitude only when the longitudes are equal;
        /// returning 0 for points that differ only in height matches Equals.
        /// </summary>
        public int CompareTo(GlobalPoint other)
        {
            if (this.longitudeAngle < other.longitudeAngle)
                return -1;

            if (this.longitudeAngle > other.longitudeAngle)
                return 1;

            if (this.latitudeAngle < other.latitudeAngle)
                return -1;

            if (this.latitudeAngle > other.latitudeAngle)
                return 1;

            return 0;
        }


        #endregion

        #region Overridden Methods

        public override int GetHashCode()
        {
            // Combines the two angle hashes with fixed multipliers and leaves altitude out, so
            // points that Equals treats as equal get the same hash.
            return this.longitudeAngle.GetHashCode() * (this.latitudeAngle.GetHashCode() + 1021) * 1000033;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is GlobalPoint))
                return false;

            GlobalPoint rhs = (GlobalPoint)obj;
            return this.longitudeAngle == rhs.longitudeAngle && this.latitudeAngle == rhs.latitudeAngle;
        }

        /// <summary>
        /// Writes the absolute latitude, then N or S, then the absolute longitude, then E or W,
        /// each part followed by a semicolon. Because the tests use &gt;= Zero, a zero angle prints
        /// as N or E.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(this.latitudeAngle.Abs().ToString());
            result.Append((this.latitudeAngle >= Angle.Zero) ? 'N' : 'S');
            result.Append(';');


            result.Append(this.longitudeAngle.Abs().ToString());
            result.Append((this.longitudeAngle >= Angle.Zero) ? 'E' : 'W');
            result.Append(';');

            return result.ToString();
        }
        #endregion
    }
}
