/*
 * Logging contract whose three Info overloads take a LogTarget that defaults to Both, while
 * Success, Warning and Error take only text.
 */
using System;

namespace IgcReadCore.Logging
{
    public interface ICommonLogger
    {
        void Info(string text, LogTarget target = LogTarget.Both, Guid? id = null);
        void Info(Object message, LogTarget target = LogTarget.Both);
        void Info(string message, Object data, LogTarget target = LogTarget.Both);

        void Success(string text);

        void Warning(string text);

        void Error(string text);
    }
}
