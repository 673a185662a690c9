/*
 * Tracks one task waypoint: its fixed order in the task, every interaction recorded at it, and the
 * one chosen by the completion logic. `IsReached` reports any interaction at all, whether or not
 * one was chosen.
 */
using System.Collections.Generic;
using System.Linq;
using IgcReadCore.Data;

namespace TaskerCore.Models
{
    public class WaypointCompletion
    {
        public Waypoint Point { get; set; }
        public List<WaypointInteraction> Interactions { get; set; }
        public WaypointInteraction ChosenInteraction { get; set; }
        public readonly int OrderInTask;

        public WaypointCompletion(Waypoint from, int order)
        {
            Interactions = new List<WaypointInteraction>();
            Point = from;
            OrderInTask = order;
        }

        public bool IsReached()
        {
            return Interactions.Any();
        }
    }
}
