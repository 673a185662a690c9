/*
 * Two directions, Backwards=10 and Forwards=20; the default value 0 names neither.
 */
namespace TaskerCore.Enumerations
{
    public enum Direction
    {
        Backwards = 10,
        Forwards = 20
    }
}
