using System;
using System.Globalization;

namespace IgcReadCore.Data
{
/// <summary>
/// An angle in decimal degrees, the latitude or longitude of a GlobalPoint.
/// </summary>
[Serializable]
 public struct Angle
    {
        private double degrees;

        /// <summary>
        /// Creates a new Angle.
        /// </summary>
        /// <param name="degrees">Decimal degrees.</param>
        public Angle(double degrees)
        {
            this.degrees = degrees;
        }

        public static readonly Angle Zero = new Angle(0);

        /// <summary>
        /// The angle in decimal degrees.
        /// </summary>
        public double Degrees
        {
            get { return this.degrees; }
        }

        public Angle Abs()
        {
            return new Angle(Math.Abs(this.degrees));
        }

        public static bool operator <(Angle lhs, Angle rhs) { return lhs.degrees < rhs.degrees; }
        public static bool operator >(Angle lhs, Angle rhs) { return lhs.degrees > rhs.degrees; }
        public static bool operator <=(Angle lhs, Angle rhs) { return lhs.degrees <= rhs.degrees; }
        public static bool operator >=(Angle lhs, Angle rhs) { return lhs.degrees >= rhs.degrees; }
        public static bool operator ==(Angle lhs, Angle rhs) { return lhs.degrees == rhs.degrees; }
        public static bool operator !=(Angle lhs, Angle rhs) { return lhs.degrees != rhs.degrees; }

        public override bool Equals(object obj)
        {
            return obj is Angle && ((Angle)obj).degrees == this.degrees;
        }

        public override int GetHashCode()
        {
            return this.degrees.GetHashCode();
        }

        /// <summary>
        /// Prints the decimal degrees.
        /// </summary>
        public override string ToString()
        {
            return this.degrees.ToString(CultureInfo.InvariantCulture);
        }
    }
}
