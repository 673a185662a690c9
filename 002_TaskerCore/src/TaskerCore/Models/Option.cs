using IgcReadCore.Data;

namespace TaskerCore.Models
{
    /// <summary>
    /// One start paired with a finish, or with the last fix before an engine run, to be evaluated.
    /// </summary>
    public class Option
    {
        public WaypointInteraction Start { get; set; }
        public WaypointInteraction Finish { get; set; }
        public IgcFix ENLOutlanding { get; set; }
    }
}
