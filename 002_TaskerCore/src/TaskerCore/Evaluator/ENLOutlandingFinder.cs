using System.Collections.Generic;
using IgcReadCore.Data;
using TaskerCore.Constants;

namespace TaskerCore.Evaluator
{
    public static class ENLOutlandingFinder
    {
        /// <summary>
        /// The first fix of the earliest run of consecutive fixes with ENL at or above ENLLimit
        /// that lasts at least ENLOverLimitSeconds, or null when the engine was not run.
        /// </summary>
        public static IgcFix FindENLOutlandingFix(IEnumerable<IgcFix> fixes)
        {
            IgcFix runStart = null;
            foreach (IgcFix fix in fixes)
            {
                if (fix.ENL < CommonConstants.ENLLimit)
                {
                    runStart = null;
                    continue;
                }
                if (runStart == null)
                    runStart = fix;
                if ((fix.TimeUTC - runStart.TimeUTC).TotalSeconds >= CommonConstants.ENLOverLimitSeconds)
                    return runStart;
            }
            return null;
        }
    }
}
