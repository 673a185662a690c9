/*
 * Uses the same gate, formula and penalty as PointCalculator2020, with the product also multiplied
 * by Hf.
 */
using TaskerCore.Models;

namespace TaskerCore.Evaluator
{
    using System;

    public class PointCalculator2022 : IPointCalculator
    {
        public PointCalculatorResult CalculateZALVEVIAPoint(PointCalculatorAgruments args)
        {
            if (args.D < args.I * 100)
            {
                return new PointCalculatorResult() { FinalScore = 0, ScoreWithoutPenalty = 0 };
            }

            // Example: Hf=0.9, N=M=I=1, D=300, V=60 gives 0.9×820.74=738.66, rounded to 739;
            // FinalScore is that minus B, never below zero.
            var score = Convert.ToInt32(Math.Round(args.N * args.M * args.Hf * (1.3 * args.D + 2 * args.V + (Math.Pow(args.V, 2) / 38) + 216) / args.I));
            return new PointCalculatorResult() { FinalScore = Math.Max(score - args.B, 0), ScoreWithoutPenalty = score };
        }
    }
}
