/*
 * Estimates takeoff and landing times from a sequence of fixes by ground speed between
 * neighbouring fixes. It scans forward for the first pair whose distance per second reaches 11.1
 * in the units `Distance` returns, then scans backward from the last fix for the same condition.
 * It wraps both times in a `FlightTimeResult`. The sequence is enumerated several times (`First`,
 * `foreach`, `Last`, `Reverse`), so it should be a stable collection rather than a one-shot query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IgcReadCore;
using IgcReadCore.Data;
using TaskerCore.Helpers;

namespace TaskerCore.Managers
{
    public class FlightTimeCalculator
    {
        public FlightTimeResult CalculateFlightTime(IEnumerable<IgcFix> fixes)
        {
            // `First` throws on an empty sequence; on the first pass `startingFix` is compared
            // with itself, giving 0/0 = NaN, which fails the test and is skipped.
            var startingFix = fixes.First();
            // These defaults survive when no pair reaches the threshold, giving a near-zero flight
            // time.
            var takeoff = DateTime.Now;
            var landing = DateTime.Now;
            foreach (var flightFix in fixes)
            {
                var distance = flightFix.Point.Distance(startingFix.Point);
                var flightDeltaT = (flightFix.TimeUTC - startingFix.TimeUTC).TotalSeconds;

                if (distance / flightDeltaT >= 11.1)
                {
                    // The earlier fix of the fast pair is taken, e.g. A→B 5 and B→C 20 over 1 s
                    // each gives takeoff at B.
                    takeoff = startingFix.TimeUTC;
                    break;
                }

                startingFix = flightFix;
            }

            startingFix = fixes.Last();

            foreach (var flightFix in fixes.Reverse().ToList())
            {
                var distance = flightFix.Point.Distance(startingFix.Point);
                // Walking backwards makes the difference negative, hence `Abs`; `landing` is the
                // earlier fix of the last fast pair in time order.
                var flightDeltaT = Math.Abs((flightFix.TimeUTC - startingFix.TimeUTC).TotalSeconds);

                if (distance / flightDeltaT >= 11.1)
                {
                    landing = flightFix.TimeUTC;
                    break;
                }

                startingFix = flightFix;
            }
            
            return new FlightTimeResult(takeoff, landing);
        }
        
        public class FlightTimeResult
        {
            public DateTime TakeOff { get; set; }
            public DateTime Landing { get; set; }
            public TimeSpan FlightTime { get; set; }

            /// <summary>
            /// `FlightTime` is computed once here and does not follow later changes to `TakeOff` or
            /// `Landing`.
            /// </summary>
            public FlightTimeResult(DateTime takeOff, DateTime landing)
            {
                TakeOff = takeOff;
                Landing = landing;
                FlightTime = landing - takeOff;
            }
        }
    }
}
