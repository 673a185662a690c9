/*
 * Four task outcomes: no task, free distance, tasked distance completed, no start.
 */
namespace TaskerCore.Enumerations
{
    public enum FlightTaskCompletionOption
    {
        NoTask = 10,
        FreeDistanceFlown = 20,
        TaskedDistanceCompleted = 30,
        NoStart = 40
    }
}
