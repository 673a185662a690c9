/*
 * Exception type with the usual three constructors, each passing its message and any inner
 * exception straight to Exception.
 */
using System;

namespace RALDATRO.Modules.NortefenTasker.Connector.Exceptions
{
    public class TaskerException : Exception
    {
        public TaskerException()
        {

        }
        public TaskerException(string message) : base(message)
        {

        }
        /// <summary>
        /// Wrapping keeps the lower-level failure available as InnerException.
        /// </summary>
        public TaskerException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
