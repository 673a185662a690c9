/*
 * Penalty exception that reports the fixed tasker code "ZeroScoreExteption" through GetTaskerCode.
 */
namespace RALDATRO.Modules.NortefenTasker.Connector.Exceptions.Penalties {
    public class ZeroScoreExteption : PenaltyBaseException {
        public override string GetTaskerCode()
        {
            return "ZeroScoreExteption";
        }
    }
}
