using TaskerCore.Helpers;
using TaskerCore.Models;

namespace TaskerCore.Evaluator
{
    using System;

    public class PointCalculator2020 : IPointCalculator
    {
        public PointCalculatorResult CalculateZALVEVIAPoint(PointCalculatorAgruments args)
        {
            if (args.D < args.I * 100)
            {
                return new PointCalculatorResult() {FinalScore = 0, ScoreWithoutPenalty = 0};
            }

            // Example: N=M=I=1, D=300, V=60 gives 390+120+94.74+216=820.74, rounded to 821.
            var score = Convert.ToInt32(Math.Round(args.N * args.M * (1.3 * args.D + 2 * args.V + (Math.Pow(args.V, 2) / 38) + 216) / args.I));
            return new PointCalculatorResult() {FinalScore  = Math.Max(score - args.B, 0), ScoreWithoutPenalty  = score};
        }
    }
}
