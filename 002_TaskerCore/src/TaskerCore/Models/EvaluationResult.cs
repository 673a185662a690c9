/*
 * Holds the outcome of a flight evaluation: the start, turnpoint and finish completions, plus the
 * goal or free and speed or distance classification. Task distance, speed, height loss and the
 * penalty totals are worked out from these completions each time they are read. Start, Finish and
 * Turnpoints must therefore be set before those properties are used. SetDistance overrides the
 * measured distance, while SetScore and SetSummary store the final score and a Hungarian summary
 * text.
 */
using IgcReadCore.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using TaskerCore.Constants;
using TaskerCore.Enumerations;
using TaskerCore.Helpers;

namespace TaskerCore.Models {
    public class EvaluationResult {
        /// <summary>
        /// Holds the override from SetDistance; while it is null, TaskDistance is measured from the
        /// waypoints instead.
        /// </summary>
        private double? manuallySetDistance;

        public EvaluationWaypointCompletion Start { get; set; }
        public EvaluationWaypointCompletion Finish { get; set; }
        public List<EvaluationWaypointCompletion> Turnpoints { get; set; }

        /// <summary>
        /// Adds up the start, every turnpoint and the finish penalty. Start and Finish must be
        /// non-null, and the parameterless constructor leaves them unset.
        /// </summary>
        public int SumSectorPenalties { get { return Start.SectorPenalty + Turnpoints.Select(tp => tp.SectorPenalty).Sum() + Finish.SectorPenalty; } }

        public int SectorPenaltyCount { get { return Start.SectorPenaltyCount + Turnpoints.Select(tp => tp.SectorPenaltyCount).Sum() + Finish.SectorPenaltyCount; } }

        /// <summary>
        /// Maps the distance type to its constant coefficient; any value other than Goal or Free
        /// yields 0.0.
        /// </summary>
        public double DistanceTypeCoefficient {
            get {
                if (DistanceType == GoalOrFreeDistance.Goal) {
                    return CommonConstants.GoalOrFreeDistance.Goal;
                } else if (DistanceType == GoalOrFreeDistance.Free) {
                    return CommonConstants.GoalOrFreeDistance.Free;
                }

                return 0.0;
            }
        }

        public GoalOrFreeDistance DistanceType { get; set; }
        public SpeedOrDistanceFlight SpeedOrDistance { get; set; }

        public IgcFix PhotoLanding { get; set; }

        /// <summary>
        /// Without an override, this sums the legs from the start through each turnpoint to the
        /// finish for speed flights, or to the photo landing point otherwise. Each leg is divided
        /// by 1000, then 3 is subtracted, the total is clamped at zero and rounded to one decimal.
        /// For example, legs totalling 45.67 give 42.67 and then 42.7. PhotoLanding must be set for
        /// non-speed flights.
        /// </summary>
        public double TaskDistance {
            get {
                if (!manuallySetDistance.HasValue) {
                    double taskDistanceBase = 0;

                    var waypoints = new List<Waypoint>();
                    waypoints.Add(Start.Point);
                    waypoints.AddRange(Turnpoints.Select(tp => tp.Point));
                    if (SpeedOrDistance == SpeedOrDistanceFlight.Speed ) {
                        waypoints.Add(Finish.Point);
                    } else {
                        // Wraps the landing position in a temporary waypoint so it can join the
                        // leg loop.
                        waypoints.Add(new Waypoint { Point = PhotoLanding.Point });
                    }

                    for (var i = 1; i < waypoints.Count; i++) {
                        var partialDistance = waypoints.ElementAt(i).Point.Distance(waypoints.ElementAt(i-1).Point) / 1000.0;

                        taskDistanceBase += partialDistance;
                    }

                    return Math.Round(Math.Max(0.0, taskDistanceBase - 3), 1);
                } else {
                    // The override is in the finer unit, so 3000 is subtracted before dividing by
                    // 1000. For example, 45670 gives 42.7, and 2500 is clamped to 0.
                    return Math.Round(Math.Max(0.0, manuallySetDistance.Value - 3000) / 1000.0, 1);
                }
            }
        }

        /// <summary>
        /// For speed flights, this is the task distance divided by the hours between the chosen
        /// start and finish fixes; 42.7 over 1.5 hours gives about 28.47. Other flights report 0.
        /// </summary>
        public double Speed {
            get {
                if (SpeedOrDistance == SpeedOrDistanceFlight.Speed) {
                    var startTime = Start.ChosenInteraction.Fix.TimeUTC;
                    var partialHours = (Finish.ChosenInteraction.Fix.TimeUTC - startTime).TotalHours;
                    var speed = TaskDistance / partialHours;
                    return speed;
                }
                return 0;
            }
        }

        /// <summary>
        /// Start pressure altitude minus finish pressure altitude, which is positive when the
        /// finish is lower; it is null for non-speed flights.
        /// </summary>
        public int? DeltaH
        {
            get
            {
                if(SpeedOrDistance== SpeedOrDistanceFlight.Speed)
                    return Start.ChosenInteraction.Fix.PressureAltitude - Finish.ChosenInteraction.Fix.PressureAltitude;
                return null;
            }
        }
        public string Summary { get; private set; }

        public int ZALVEVIAScore { get; private set; }

        public EvaluationResult() {
            Turnpoints = new List<EvaluationWaypointCompletion>();
        }
        
        /// <summary>
        /// Builds a result from raw fixes. The start interaction is recreated as a Leave and the
        /// finish as an Enter, each keeping its penalty flag, and each turnpoint fix becomes a
        /// completion numbered from 1. The result starts as a free distance flight.
        /// </summary>
        public EvaluationResult(Waypoint start, WaypointInteraction startInt, List<IgcFix> tps, Waypoint finish, WaypointInteraction finishInt) {
            Start = new EvaluationWaypointCompletion(start, new WaypointInteraction(startInt.Fix, InteractionDirection.Leave, startInt.WithPenalty));
            Turnpoints = new List<EvaluationWaypointCompletion>();
            var order = 1;
            foreach (var fix in tps) {
                Turnpoints.Add(new EvaluationWaypointCompletion(fix, order));
                order++;
            }
            Finish = new EvaluationWaypointCompletion(finish, new WaypointInteraction(finishInt.Fix, InteractionDirection.Enter, finishInt.WithPenalty));

            DistanceType = GoalOrFreeDistance.Free;
        }
        
        public void SetScore(int score) {
            ZALVEVIAScore = score;
        }
        
        public void SetDistance(double distance) {
            manuallySetDistance = distance;
        }

        /// <summary>
        /// The checks run in order and the first match wins: free distance not allowed, then a zero
        /// free score, then no declared task, then a speed task flown as free distance. After
        /// those, goal wins ties, so goal 500 against free 480 gives the goal text quoting 480 free
        /// points.
        /// </summary>
        public void SetSummary(int freePoint, int goalPoint, FlightTaskCompletionOption completion, bool isFreeDistanceAllowed) {
            string isRally = string.Empty;
            // The prefix marks the flight as a speed task or a distance task.
            if (SpeedOrDistance == SpeedOrDistanceFlight.Speed)
            {
                isRally = "Hazaérő szám, ";
            }
            else
            {
                isRally = "Terepes szám, ";
            }

            if (!isFreeDistanceAllowed) {
                Summary = isRally + "ami a Rally Kupa szabályai szerint lett kiértékelve.";
                return;
            }
            if (freePoint == 0) {
                Summary = isRally + "ami sajnos cél-, és szabad távként kiértékelve sem éri el a minimális távhosszt.";
                return;
            }
            if (completion == FlightTaskCompletionOption.NoTask) {
                Summary = isRally + "amin nem volt deklarált feladat, így szabad távként lett kiértékelve.";
                return;
            }
            
            if (completion == FlightTaskCompletionOption.FreeDistanceFlown && SpeedOrDistance == SpeedOrDistanceFlight.Speed)
            {
                Summary = isRally + "amin nem lett teljesítve a deklarált feladat, így szabad távként lett kiértékelve.";
                return;
            }
            if (goalPoint >= freePoint) {
                Summary = $"{isRally}amely céltávként lett kiértékelve. (Szabad távként {freePoint} pontot érne)";
                return;
            }
            Summary = $"{isRally}amely szabad távként lett kiértékelve. (Céltávként {goalPoint} pontot érne)";
            
        }
    }
}
