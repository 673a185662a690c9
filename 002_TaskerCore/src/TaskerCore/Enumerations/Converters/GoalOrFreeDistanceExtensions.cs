/*
 * Extension method that maps a GoalOrFreeDistance to the DistanceType of the same name, matching
 * by case rather than by numeric value.
 */
using System;
using TaskerCore.Enumerations.Results;

namespace TaskerCore.Enumerations.Converters
{
    public static class GoalOrFreeDistanceExtensions
    {
        public static DistanceType ToDistanceType(this GoalOrFreeDistance value)
        {
            switch (value)
            {
                case GoalOrFreeDistance.Goal:
                    return DistanceType.Goal;
                case GoalOrFreeDistance.Free:
                    return DistanceType.Free;
                default:
                    // Reached for values cast from undefined numbers, such as 0 or 15.
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }
}
