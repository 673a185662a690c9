namespace RALDATRO.Modules.NortefenTasker.Connector.Exceptions.Penalties {
    /// <summary>
    /// Each penalty case supplies its own code string through the abstract method below.
    /// </summary>
    public abstract class PenaltyBaseException : TaskerException {
        /// <summary>
        /// Returns the penalty code.
        /// </summary>
        public abstract string GetTaskerCode();
    }
}
