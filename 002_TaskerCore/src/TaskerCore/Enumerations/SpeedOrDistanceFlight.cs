/*
 * Flight kind, Speed=10 or Distance=20; the default value 0 names neither.
 */
namespace TaskerCore.Enumerations
{
    public enum SpeedOrDistanceFlight
    {
        Speed = 10,
        Distance = 20
    }
}
