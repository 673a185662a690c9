/*
 * Generates IGC lines for the tests. The output has a header (with the ENL extension line when
 * withEnl is set), a C-record task declaration, and B fixes. The fixes are ten ground fixes at the
 * first route point, then fixes every interval seconds along the route, then ten ground fixes at
 * the last point. Airborne positions are interpolated linearly in degrees along legs whose lengths
 * come from a flat-earth approximation. The tests parse these lines with IgcReader before scoring
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tests
{
    /// <summary>
    /// Writes synthetic IGC logs: a declared task and a flight flown along a route at 30 m/s and
    /// 1000 m, with ten ground fixes at 100 m before and after it.
    /// </summary>
    public static class FlightBuilder
    {
        public static readonly double[] Home = { 47.5, 19.0 };
        /// <summary>
        /// The same Home array is the first and last point, so the triangle closes exactly.
        /// </summary>
        public static readonly double[][] Triangle = { Home, new[] { 47.5, 19.73 }, new[] { 47.927, 19.365 }, Home };
        /// <summary>
        /// Only the time of day is written into the B records; the date comes from the HFDTE header
        /// line.
        /// </summary>
        public static readonly DateTime FirstFix = new DateTime(2023, 7, 15, 9, 0, 0);

        /// <summary>
        /// task: start, turnpoints and finish; route: the points flown through. The engine runs
        /// (ENL 900) for 60 s from engineFrom seconds after takeoff.
        /// </summary>
        public static string[] Lines(double[][] task, double[][] route, int interval = 10, int engineFrom = -1, bool withEnl = true)
        {
            List<string> lines = new List<string>
            {
                "AXXX001", "HFDTE150723", "HFPLTPILOTINCHARGE:Teszt Pilóta", "HFGTYGLIDERTYPE:LS4", "HFGIDGLIDERID:HA-1234",
                "HFCIDCOMPETITIONID:T1", "HFCCLCOMPETITIONCLASS:Club"
            };
            if (withEnl)
                lines.Add("I013638ENL");
            // The turnpoint count is the task length minus the start and finish, so Triangle's
            // four points give "02".
            lines.Add("C1507230800001507230001" + (task.Length - 2).ToString("00"));
            lines.Add("C0000000N00000000E");
            // The first point is named "Start", the last "Finish", and each one between them "TP"
            // plus its index.
            for (int i = 0; i < task.Length; i++)
                lines.Add("C" + Coordinates(task[i]) + (i == 0 ? "Start" : i == task.Length - 1 ? "Finish" : "TP" + i));
            lines.Add("C0000000N00000000E");

            // legEnds[i] is the distance in metres from route[0] to route[i] along the route, and
            // legEnds[0] is 0. Longitude differences are scaled by the cosine of the leg end's
            // latitude.
            double[] legEnds = new double[route.Length];
            for (int i = 1; i < route.Length; i++)
            {
                double dx = (route[i][1] - route[i - 1][1]) * Math.Cos(route[i][0] * Math.PI / 180) * 111195;
                double dy = (route[i][0] - route[i - 1][0]) * 111195;
                legEnds[i] = legEnds[i - 1] + Math.Sqrt(dx * dx + dy * dy);
            }
            DateTime time = FirstFix;
            for (int i = 0; i < 10; i++, time = time.AddSeconds(interval))
                lines.Add(Fix(time, route[0], 100, 0));
            // t is the number of seconds since takeoff at 30 m/s. The loop runs one interval past
            // the time needed to cover the route, and along is clamped, so the last airborne fix
            // lies on the final route point.
            for (int t = interval; t < legEnds.Last() / 30 + interval; t += interval, time = time.AddSeconds(interval))
            {
                double along = Math.Min(t * 30.0, legEnds.Last());
                // The first leg whose end reaches along is used; Math.Max keeps leg at 1 or above,
                // so leg − 1 stays a valid index.
                int leg = Math.Max(1, Array.FindIndex(legEnds, end => end >= along));
                double part = (along - legEnds[leg - 1]) / (legEnds[leg] - legEnds[leg - 1]);
                double[] point = { route[leg - 1][0] + (route[leg][0] - route[leg - 1][0]) * part, route[leg - 1][1] + (route[leg][1] - route[leg - 1][1]) * part };
                // The ENL is 900 for t in [engineFrom, engineFrom + 60), and a negative engineFrom
                // turns the engine off. For example, engineFrom 4800 at a 10 s interval gives six
                // fixes, at t = 4800 to 4850.
                lines.Add(Fix(time, point, 1000, engineFrom >= 0 && t >= engineFrom && t < engineFrom + 60 ? 900 : 0));
            }
            for (int i = 0; i < 10; i++, time = time.AddSeconds(interval))
                lines.Add(Fix(time, route.Last(), 100, 0));
            return lines.ToArray();
        }

        static string Fix(DateTime time, double[] point, int altitude, int enl)
        {
            // Altitude is written twice, as pressure and as GNSS, and the three ENL digits fill
            // bytes 36–38 as declared by I013638ENL.
            return "B" + time.ToString("HHmmss") + Coordinates(point) + "A" + altitude.ToString("00000") + altitude.ToString("00000") + enl.ToString("000");
        }

        static string Coordinates(double[] point)
        {
            // Coordinates are written in thousandths of minutes, and only the N and E letters are
            // written, so the inputs must be non-negative. For example, 47.5 gives 2850000, which
            // becomes "47" + "30000" + "N".
            int lat = (int)Math.Round(point[0] * 60000), lon = (int)Math.Round(point[1] * 60000);
            return (lat / 60000).ToString("00") + (lat % 60000).ToString("00000") + "N" + (lon / 60000).ToString("000") + (lon % 60000).ToString("00000") + "E";
        }
    }
}
