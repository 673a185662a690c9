/*
 * Declares three operations: TaskIt, which runs asynchronously; DoMagic, which returns an
 * EvaluationResult; and FindCompletionOfTask, which takes a task, fixes and a fix interval.
 */
using System.Threading.Tasks;
using IgcReadCore.Data;
using TaskerCore.Models;

namespace TaskerCore
{
    using System.Collections.Generic;

    public interface ITaskerCore
    {
        Task<TaskItResult> TaskIt(TaskItArguments taskItArguments);

        EvaluationResult DoMagic(EvaluationArguments args);

        FlightTaskCompletion FindCompletionOfTask(IgcTask task, IEnumerable<IgcFix> fixList, int fixInterval);
    }
}
