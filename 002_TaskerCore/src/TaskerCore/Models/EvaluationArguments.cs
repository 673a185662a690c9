/*
 * Bundles the inputs for one flight evaluation. These are the recorded fixes, the declared task,
 * whether free distance is allowed, a handicap, an outlanding fix, and the start and finish
 * waypoint interactions. Every value is set once by the constructor, and the private setters keep
 * it fixed after that.
 */
using System.Collections.Generic;
using IgcReadCore.Data;

namespace TaskerCore.Models {
    public class EvaluationArguments {
        public List<IgcFix> FixList { get; private set; }
        public IgcTask DeclaredTask { get; private set; }
        public bool IsFreeDistanceAllowed { get; private set; }
        public double Handicap { get; private set; }
        public IgcFix EnlOutlanding { get; private set; }

        public WaypointInteraction Start { get; private set; }
        public WaypointInteraction Finish { get; private set; }

        /// <summary>
        /// Finish defaults to null when it is omitted. No argument is checked, so a null goes
        /// straight into its property.
        /// </summary>
        public EvaluationArguments(List<IgcFix> _fixList, IgcTask _declaredTask, bool _isFreeDistanceAllowed, double _handicap,
                                    IgcFix _enlOutlanding, WaypointInteraction _start, WaypointInteraction _finish = null) {
            FixList = _fixList;
            DeclaredTask = _declaredTask;
            IsFreeDistanceAllowed = _isFreeDistanceAllowed;
            Handicap = _handicap;
            EnlOutlanding = _enlOutlanding;
            Start = _start;
            Finish = _finish;
        }
    }
}
