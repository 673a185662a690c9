/*
 * Records one crossing of a waypoint at a fix, with its direction and penalty flag. `OrderInTask`
 * is a public field that the constructor leaves at 0 for the completion logic to set.
 */
using IgcReadCore.Data;
using TaskerCore.Enumerations;

namespace TaskerCore.Models
{
    public class WaypointInteraction
    {
        public IgcFix Fix { get; set; }
        public InteractionDirection Direction { get; set; }
        public int OrderInTask;
        public bool WithPenalty { get; set; }

        public WaypointInteraction(IgcFix fix, InteractionDirection dir, bool penalty = false)
        {
            Fix = fix;
            Direction = dir;
            WithPenalty = penalty;
        }
    }
}
