/*
 * Computes ground distances in metres between two GlobalPoints, ignoring altitude, in two ways:
 * DistanceOnSphere is a single haversine formula on a sphere, while Distance solves the ellipsoid
 * case iteratively and then applies a series correction. Both methods convert degrees through
 * ToRadians and read only the constants below, so they share no mutable state and can be called in
 * any order.
 */
using System;
using IgcReadCore.Data;

namespace TaskerCore.Helpers
{
    /// <summary>
    /// Distances between two points, in metres. Altitude is not taken into account.
    /// </summary>
    public static class GlobalPointExtensions
    {
        /// <summary>
        /// Mean radius used only by DistanceOnSphere; one degree of latitude there is 6371000 × π /
        /// 180 ≈ 111195 m, the figure FlightBuilder uses.
        /// </summary>
        private const double EarthRadius = 6371000;
        // WGS84 ellipsoid: semi-major axis, flattening and semi-minor axis.
        private const double A = 6378137.0;
        private const double F = 1 / 298.257223563;
        /// <summary>
        /// Derived semi-minor axis: 6378137 × (1 − 1/298.257223563) ≈ 6356752.3 m.
        /// </summary>
        private const double B = A * (1 - F);

        /// <summary>
        /// Great-circle distance on a sphere of the mean Earth radius (haversine). Quicker than
        /// Distance, so it is used as a pre-filter.
        /// </summary>
        public static double DistanceOnSphere(this GlobalPoint from, GlobalPoint to)
        {
            double lat1 = ToRadians(from.Latitude);
            double lat2 = ToRadians(to.Latitude);
            double sinHalfDLat = Math.Sin((lat2 - lat1) / 2);
            double sinHalfDLon = Math.Sin(ToRadians(to.Longitude - from.Longitude) / 2);
            double h = sinHalfDLat * sinHalfDLat + Math.Cos(lat1) * Math.Cos(lat2) * sinHalfDLon * sinHalfDLon;
            // h is the haversine of the central angle. Math.Min caps sqrt(h) at 1, because
            // rounding can push it just above 1 for nearly opposite points, and Math.Asin would
            // then return NaN.
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        /// <summary>
        /// Distance on the WGS84 ellipsoid by Vincenty's inverse formula. The same point gives 0.
        /// </summary>
        public static double Distance(this GlobalPoint from, GlobalPoint to)
        {
            double l = ToRadians(to.Longitude - from.Longitude);
            // Reduced latitudes on the auxiliary sphere, which the iteration below works on.
            double u1 = Math.Atan((1 - F) * Math.Tan(ToRadians(from.Latitude)));
            double u2 = Math.Atan((1 - F) * Math.Tan(ToRadians(to.Latitude)));
            double sinU1 = Math.Sin(u1), cosU1 = Math.Cos(u1);
            double sinU2 = Math.Sin(u2), cosU2 = Math.Cos(u2);

            double lambda = l;
            double previousLambda;
            double sinSigma, cosSigma, sigma, cosSqAlpha, cos2SigmaM;
            int iterations = 0;
            // Lambda is refined until it changes by at most 1e-12 rad or 200 passes have run; if
            // it has not settled by then, the last values are used as they stand.
            do
            {
                double sinLambda = Math.Sin(lambda), cosLambda = Math.Cos(lambda);
                double a = cosU2 * sinLambda;
                double b = cosU1 * sinU2 - sinU1 * cosU2 * cosLambda;
                sinSigma = Math.Sqrt(a * a + b * b);
                // Coincident points give sinSigma 0, so the method returns 0 here before the
                // division on the next lines.
                if (sinSigma == 0)
                    return 0;
                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                double sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
                cosSqAlpha = 1 - sinAlpha * sinAlpha;
                // Both points on the equator give cosSqAlpha = 0.
                cos2SigmaM = cosSqAlpha != 0 ? cosSigma - 2 * sinU1 * sinU2 / cosSqAlpha : 0;
                double c = F / 16 * cosSqAlpha * (4 + F * (4 - 3 * cosSqAlpha));
                previousLambda = lambda;
                lambda = l + (1 - c) * F * sinAlpha * (sigma + c * sinSigma * (cos2SigmaM + c * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
            } while (Math.Abs(lambda - previousLambda) > 1e-12 && ++iterations < 200);

            // These lines use the cosSqAlpha, sigma and cos2SigmaM values from the last pass of
            // the loop.
            double uSq = cosSqAlpha * (A * A - B * B) / (B * B);
            double bigA = 1 + uSq / 16384 * (4096 + uSq * (-768 + uSq * (320 - 175 * uSq)));
            double bigB = uSq / 1024 * (256 + uSq * (-128 + uSq * (74 - 47 * uSq)));
            double deltaSigma = bigB * sinSigma * (cos2SigmaM + bigB / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)
                - bigB / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM)));
            // The ellipsoid arc: semi-minor axis × series factor × corrected angular distance, in
            // metres.
            return B * bigA * (sigma - deltaSigma);
        }

        private static double ToRadians(double degrees)
        {
            // For example, 180 degrees gives π.
            return degrees * Math.PI / 180.0;
        }
    }
}
