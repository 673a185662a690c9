/*
 * Waypoint roles Start, Turnpoint, Finish and PhotoLanding, numbered 10 to 40.
 */
namespace TaskerCore.Enumerations
{
    public enum WaypointType
    {
        Start = 10,
        Turnpoint = 20,
        Finish = 30,
        PhotoLanding = 40
    }
}
