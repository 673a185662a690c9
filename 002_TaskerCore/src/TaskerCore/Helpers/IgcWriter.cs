/*
 * Builds the L lines that are appended to an evaluated log. The route comes from the
 * EvaluationResult: the start, then the turnpoints, then the finish for a speed flight or the
 * photo-landing point otherwise. Pilot and glider header lines from igc.Info come first, then a
 * declaration line, then the route points framed by two zero points. Every line then gets the LCU
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IgcReadCore.Constants;
using IgcReadCore.Data;
using TaskerCore.Enumerations;
using TaskerCore.Models;

namespace TaskerCore.Helpers
{
    /// <summary>
    /// Writes an evaluated task as IGC lines to append to the log: L records holding the SeeYou
    /// header and the route in the C-record layout that IgcReader reads.
    /// </summary>
    public class IgcWriter
    {
        /// <summary>
        /// Zero latitude and longitude, written before and after the route points, as in the C
        /// records that FlightBuilder writes.
        /// </summary>
        private const string EmptyPoint = "0000000N00000000E";

        public List<string> CreateLinesToBeAdded(EvaluationResult result, IgcFile igc)
        {
            // The same route that EvaluationResult.TaskDistance measures.
            List<Waypoint> route = new List<Waypoint> { result.Start.Point };
            route.AddRange(result.Turnpoints.Select(tp => tp.Point));
            // For a distance flight the last point is a new Waypoint with only Point set, from the
            // photo landing.
            route.Add(result.SpeedOrDistance == SpeedOrDistanceFlight.Speed ? result.Finish.Point : new Waypoint { Point = result.PhotoLanding.Point });

            // The declaration line holds the declaration time (ddMMyyHHmmss), the flight date
            // (ddMMyy), a fixed "0001" field and the turnpoint count in two digits, so two
            // turnpoints give "02".
            List<string> lines = new List<string>
            {
                IgcReadConstants.SeeYouPilot + igc.Info.PilotName,
                IgcReadConstants.SeeYouGliderType + igc.Info.GliderType,
                IgcReadConstants.SeeYouGliderId + igc.Info.GliderId,
                IgcReadConstants.SeeYouCompId + igc.Info.GliderCompId,
                IgcReadConstants.SeeYouCompClass + igc.Info.CompClass,
                IgcReadConstants.DeclarationPrefix + igc.Info.UTCTimeOfDeclaration.ToString("ddMMyyHHmmss", CultureInfo.InvariantCulture)
                    + igc.Info.DateOfFlight.ToString("ddMMyy", CultureInfo.InvariantCulture) + "0001" + result.Turnpoints.Count.ToString("00"),
                IgcReadConstants.DeclarationPrefix + EmptyPoint
            };
            // Latitude is written with two degree digits and longitude with three, each followed
            // by its hemisphere letter and then the waypoint name.
            lines.AddRange(route.Select(wp => IgcReadConstants.DeclarationPrefix + FormatCoordinate(wp.Point.Latitude, 2, "N", "S")
                + FormatCoordinate(wp.Point.Longitude, 3, "E", "W") + wp.Name));
            lines.Add(IgcReadConstants.DeclarationPrefix + EmptyPoint);
            // The header lines get the prefix too; the tests remove the first five characters of
            // each line to read them back as C records.
            return lines.Select(line => IgcReadConstants.LCU + line).ToList();
        }

        /// <summary>
        /// Decimal degrees as degrees and thousandths of minutes: 47.508333 gives "4730500N".
        /// </summary>
        private static string FormatCoordinate(double degrees, int degreeDigits, string positive, string negative)
        {
            // Worked example: 47.508333 × 60000 = 2850499.98, which rounds to 2850500; 2850500 /
            // 60000 = 47 and the remainder is 30500, giving "47" + "30500" + "N". The rounding
            // happens before the split, and the letter comes from the sign because Abs drops it.
            int thousandthsOfMinutes = Convert.ToInt32(Math.Round(Math.Abs(degrees) * 60000));
            return (thousandthsOfMinutes / 60000).ToString(new string('0', degreeDigits)) + (thousandthsOfMinutes % 60000).ToString("00000")
                + (degrees < 0 ? negative : positive);
        }
    }
}
