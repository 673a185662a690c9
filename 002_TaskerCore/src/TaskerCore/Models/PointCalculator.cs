/*
 * Gathers the scoring inputs for a flight: distance type, track type, distance, handicap, speed,
 * height factor and sector penalties. The values come from an evaluation result, from raw flight
 * values, or from distance and height alone. The height factor is derived from distance, handicap
 * and height difference, so every constructor sets `D` and `I` before calling `CalculateHf`.
 */
using System;
using System.Linq;
using IgcReadCore.Data;
using TaskerCore.Constants;
using TaskerCore.Enumerations;

namespace TaskerCore.Models
{
    public class PointCalculatorAgruments
    {
        public double N { get; private set; }
        public double M { get; private set; }
        public double Hf { get; private set; }
        public double D { get; private set; }
        public double I { get; private set; }
        public double V { get; private set; }
        public int B { get; private set; }

        public PointCalculatorAgruments(IgcTask declaredTask, EvaluationResult flightResult, double handicap, double? speed = null, double? distance = null)
        {
            N = flightResult.DistanceTypeCoefficient;
            M = declaredTask.TrackType == IgcReadCore.Enums.ClosedOrOpenTrack.Closed ? CommonConstants.ClosedOrOpenTrack.Closed : CommonConstants.ClosedOrOpenTrack.Open;
            D = distance ?? flightResult.TaskDistance;
            I = handicap;
            // Speed counts only for speed flights; an explicit `speed` overrides the evaluated
            // one.
            V = flightResult.SpeedOrDistance == SpeedOrDistanceFlight.Speed ? (speed ?? flightResult.Speed) : 0;
            Hf = CalculateHf(flightResult.DeltaH);
            B = flightResult.SumSectorPenalties;
        }

        public PointCalculatorAgruments(bool isCelTav, bool isZartPalya, double distance, int? deltaH, double handicap, DateTime start, DateTime? finish, int sumOfPenalties)
        {
            N = isCelTav ? CommonConstants.GoalOrFreeDistance.Goal : CommonConstants.GoalOrFreeDistance.Free;
            M = isZartPalya ? CommonConstants.ClosedOrOpenTrack.Closed : CommonConstants.ClosedOrOpenTrack.Open;
            D = distance;
            I = handicap;
            if (finish != null)
            {
                // `V` is distance per hour of start-to-finish time, e.g. 300 over 4 h gives 75.
                var flightH = (finish.Value - start).TotalHours;
                V = distance / flightH;
            }
            else
            {
                V = 0;
            }

            Hf = CalculateHf(deltaH);
            B = sumOfPenalties;
        }

        /// <summary>
        /// Here `N`, `M`, `V` and `B` stay 0.
        /// </summary>
        public PointCalculatorAgruments(double distance, int? deltaH, double handicap)
        {
            D = distance;
            I = handicap;
            Hf = CalculateHf(deltaH);
        }

        /// <summary>
        /// The ratio (D/(I·100))/(deltaH/1350) is clamped to 0.8–1: D 300, I 1, deltaH 1350 gives
        /// 3, so 1; D 100, I 1, deltaH 2700 gives 0.5, so 0.8. A null or non-positive deltaH gives
        /// 1.
        /// </summary>
        private double CalculateHf(int? deltaH)
        {
            if (deltaH == null || deltaH <= 0)
                return 1;
            return (Math.Max(Math.Min((D / (I * 100)) / (deltaH.Value / 1350d), 1.0), 0.8));
        }
    }
    /// <summary>
    /// Holds the score before and after penalties.
    /// </summary>
    public class PointCalculatorResult
    {
        public int ScoreWithoutPenalty { get; set; }
        public int FinalScore { get; set; }
    }
}
