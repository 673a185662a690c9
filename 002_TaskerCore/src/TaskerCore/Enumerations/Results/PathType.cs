/*
 * Result-side Closed=10 or Open=20, produced by ToPathType from a ClosedOrOpenTrack.
 */
namespace TaskerCore.Enumerations.Results
{
    public enum PathType
    {
        Closed = 10,
        Open = 20
    }
}
