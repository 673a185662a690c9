/*
 * Declared route of a start, ordered turnpoints and a finish; the turnpoint list starts empty,
 * while Start and Finish start null.
 */
using System.Collections.Generic;

namespace IgcReadCore.Data
{
    public class IgcTask
    {
        public Waypoint Start { get; set; }
        public List<Waypoint> Turnpoints { get; set; }
        public Waypoint Finish { get; set; }

        public IgcTask()
        {
            Turnpoints = new List<Waypoint>();
        }

        public Enums.ClosedOrOpenTrack TrackType { get; set; }
    }
}
