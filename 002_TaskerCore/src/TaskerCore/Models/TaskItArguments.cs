/*
 * Bundles the inputs for evaluating a flight: the IGC file, engine flag, handicap and whether free
 * distance is allowed. These are set once through the constructor and are read-only from outside.
 */
using IgcReadCore.Data;

namespace TaskerCore.Models
{
    public class TaskItArguments
    {
        public IgcFile Igc { get; private set; }
        public bool HasEngine { get; private set; }
        public double Handicap { get; private set; }
        public bool IsFreeDistanceAllowed { get; private set; }

        public TaskItArguments(IgcFile _igc, bool _hasEngine, double _handicap, bool _isFreeDistanceAllowed)
        {
            Igc = _igc;
            HasEngine = _hasEngine;
            Handicap = _handicap;
            IsFreeDistanceAllowed = _isFreeDistanceAllowed;
        }
    }
}
