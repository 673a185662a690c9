namespace IgcReadCore.Logging
{
    public enum LogTarget
    {
        /// <summary>
        /// ZALVEVIA-ban megjelenjen
        /// </summary>
        ZALVEVIA = 0,
        /// <summary>
        /// Taskerben jelenjen meg
        /// </summary>
        Tasker = 1,
        /// <summary>
        /// Mindkét helyen jelenjen meg
        /// </summary>
        Both = 2,
        /// <summary>
        /// A kiértékelés lépéseinél jelenjen meg
        /// </summary>
        Evaluator = 3,
        /// <summary>
        /// A Connector (TaskIt) lépéseinél jelenjen meg
        /// </summary>
        Connector = 4
    }
}
