/*
 * Pairs a waypoint with the interaction chosen for it and derives the sector penalty from that
 * interaction's penalty flag. An instance can be built from an existing WaypointCompletion, from
 * an explicit waypoint and interaction, or from a bare fix that becomes a generated, numbered
 * turnpoint.
 */
using IgcReadCore.Data;
using System;
using TaskerCore.Constants;

namespace TaskerCore.Models {
    public class EvaluationWaypointCompletion {
        public Waypoint Point { get; set; }

        public WaypointInteraction ChosenInteraction { get; set; }
        
        /// <summary>
        /// Zero when no interaction was chosen; otherwise the constant sector penalty if the
        /// interaction is flagged, and zero if it is not.
        /// </summary>
        public int SectorPenalty {
            get {
                if (ChosenInteraction != null) {
                    // Each penalised interaction costs 50 points.
                    return (ChosenInteraction.WithPenalty ? 1 : 0) * CommonConstants.SectorPenalty;
                } else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Counts one penalty when the chosen interaction is flagged, and zero when it is not
        /// flagged or when there is no interaction.
        /// </summary>
        public int SectorPenaltyCount {
            get {
                if (ChosenInteraction != null) {
                    return ChosenInteraction.WithPenalty ? 1 : 0;
                } else {
                    return 0;
                }
            }
        }

        public EvaluationWaypointCompletion(WaypointCompletion wpc) {
            Point = wpc.Point;
            ChosenInteraction = wpc.ChosenInteraction;
        }

        public EvaluationWaypointCompletion(Waypoint wp, WaypointInteraction wi) {
            Point = wp;
            ChosenInteraction = wi;
        }

        public EvaluationWaypointCompletion() {

        }

        /// <summary>
        /// Turns a fix into a new waypoint with a fresh Guid, named by the prefix plus the order; a
        /// null order leaves just the prefix. Its interaction is an Enter without penalty.
        /// </summary>
        public EvaluationWaypointCompletion(IgcFix fix, int? order = null) {
            Point = new Waypoint { Id = Guid.NewGuid(), Point = fix.Point, Name = "Taszkolt pont  " + order };
            ChosenInteraction = new WaypointInteraction(fix, Enumerations.InteractionDirection.Enter, false);
        }
    }
}
