/*
 * Shared limits and multipliers for task evaluation: cylinder and penalty radii, ENL thresholds
 * and duration, the sector penalty, distance thresholds, and track and distance factors.
 */
namespace TaskerCore.Constants
{
    public class CommonConstants
    {
        public const int CylinderRadius = 500;
        public const int PenaltyRadius = 1000;
        public const int StartCylinderRadius = 3000;
        public const int StartPenaltyRadius = 3500;
        public const int ENLLimitOn = 300;
        public const int ENLLimitOff = 1000;
        public const int ENLOverLimitSeconds = 30;
        public const int SectorPenalty = 50;
        public const int ClosedTrackDistance = 25000;
        public const int UnrealisticDistance = 1250;
        public const string TaskedTurnpoinName = "Taszkolt pont ";

        /// <summary>
        /// Unlike the constants, this is a mutable static field that starts at ENLLimitOn;
        /// assigning it changes the limit for every reader in the process.
        /// </summary>
        public static int ENLLimit = ENLLimitOn;

        public struct ClosedOrOpenTrack
        {
            public const double Closed = 1.0;
            public const double Open = 0.8;
        }

        public struct GoalOrFreeDistance
        {
            public const double Goal = 1.0;
            public const double Free = 0.9;
        }
    }
}
