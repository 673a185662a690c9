/*
 * Free=10 and Goal=20; ToDistanceType maps each to DistanceType by name.
 */
namespace TaskerCore.Enumerations
{
    public enum GoalOrFreeDistance
    {
        Free = 10,
        Goal = 20
    }
}
