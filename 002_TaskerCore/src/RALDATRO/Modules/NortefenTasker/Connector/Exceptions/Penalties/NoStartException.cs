/*
 * Penalty exception that reports the fixed tasker code "NoStartException" through GetTaskerCode.
 */
namespace RALDATRO.Modules.NortefenTasker.Connector.Exceptions.Penalties {
    public class NoStartException : PenaltyBaseException {
        public override string GetTaskerCode() {
            return "NoStartException";
        }
    }
}
