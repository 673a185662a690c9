using RALDATRO.Modules.NortefenTasker.Connector.Exceptions.Penalties;

namespace TaskerCore.Exceptions.Penalties {
    /// <summary>
    /// Thrown when a free-distance result is too long to be real, so the log must hold bad fixes.
    /// </summary>
    public class LoggerErrorException : PenaltyBaseException {
        public override string GetTaskerCode() {
            return "LoggerErrorException";
        }
    }
}
