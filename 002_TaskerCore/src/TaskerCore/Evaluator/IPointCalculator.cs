/*
 * Scoring contract, implemented by both PointCalculator2020 and PointCalculator2022.
 */
using TaskerCore.Models;

namespace TaskerCore.Evaluator
{
    public interface IPointCalculator
    {
        PointCalculatorResult CalculateZALVEVIAPoint(PointCalculatorAgruments args);
    }
}
