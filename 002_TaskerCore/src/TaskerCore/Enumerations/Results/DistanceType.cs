/*
 * Result-side Free or Goal, the target of ToDistanceType; same numbers as GoalOrFreeDistance.
 */
namespace TaskerCore.Enumerations.Results
{
    public enum DistanceType
    {
        Free = 10,
        Goal = 20
    }
}
