/*
 * Extension method that maps a ClosedOrOpenTrack to the PathType of the same name, matching by
 * case rather than by numeric value.
 */
using System;
using IgcReadCore.Enums;
using TaskerCore.Enumerations.Results;

namespace TaskerCore.Enumerations.Converters
{
    public static class PathTypeExtensions
    {
        public static PathType ToPathType(this ClosedOrOpenTrack value)
        {
            switch (value)
            {
                case ClosedOrOpenTrack.Closed:
                    return PathType.Closed;
                case ClosedOrOpenTrack.Open:
                    return PathType.Open;
                // Any value other than the two named cases throws, including one cast from an
                // unlisted number.
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }
}
