/*
 * A command-line example that reads an IGC file named by the first argument, takes the handicap
 * from the second argument and scores the flight with TaskerCore.TaskIt. The results go to
 * standard output, and log messages and errors go to standard error through ConsoleLogger. The
 * program returns 0 after printing a result, and 1 on a usage error or any exception.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using IgcReadCore;
using IgcReadCore.Data;
using IgcReadCore.Logging;
using Newtonsoft.Json.Linq;
using RALDATRO.Modules.NortefenTasker.Connector.Exceptions.Penalties;
using TaskerCore.Models;

namespace ScoreFlight
{
    /// <summary>
    /// Plays the libraries' caller: reads a flight log, scores it with TaskIt and prints the result.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Writes each message to standard error, one line each.
        /// </summary>
        private class ConsoleLogger : ICommonLogger
        {
            /// <summary>
            /// Each overload prints only its text or message; target, id and data are ignored.
            /// </summary>
            public void Info(string text, LogTarget target = LogTarget.Both, Guid? id = null) { Console.Error.WriteLine(text); }
            public void Info(object message, LogTarget target = LogTarget.Both) { Console.Error.WriteLine(message); }
            public void Info(string message, object data, LogTarget target = LogTarget.Both) { Console.Error.WriteLine(message); }
            public void Success(string text) { Console.Error.WriteLine(text); }
            public void Warning(string text) { Console.Error.WriteLine(text); }
            public void Error(string text) { Console.Error.WriteLine(text); }
        }

        private static async Task<int> Main(string[] args)
        {
            // With fewer than two arguments the program prints a usage line and exits with 1.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Használat: ScoreFlight <repülés.igc> <handicap> [engine] [nofree]");
                return 1;
            }
            try
            {
                IgcFile igc = new IgcReader().ParseIgc(args[0]);
                // The flags are matched as whole arguments in any position. The handicap is parsed
                // with the invariant culture, so it needs a point, as in "1.05". A malformed
                // number throws, which the general catch below turns into exit code 1. The last
                // constructor argument is true unless "nofree" is given.
                TaskItArguments arguments = new TaskItArguments(igc, args.Contains("engine"), double.Parse(args[1], CultureInfo.InvariantCulture), !args.Contains("nofree"));
                TaskItResult result = await new TaskerCore.Evaluator.TaskerCore(new ConsoleLogger()).TaskIt(arguments);

                Console.WriteLine($"Pilóta: {igc.Info.PilotName}, dátum: {result.TaskDate:yyyy-MM-dd}");
                Console.WriteLine($"Pontszám: {result.Score}");
                Console.WriteLine($"Táv: {result.Distance} km, átlagsebesség: {result.AverageSpeed:0.0} km/h");
                Console.WriteLine($"Táv típusa: {result.DistanceType}, pálya típusa: {result.PathType}");
                // The code appends "Z" to each printed time.
                Console.WriteLine($"Indulás: {result.StartDateTime:HH:mm:ss}Z, érkezés: {result.FinishDateTime:HH:mm:ss}Z");
                foreach (TurnPoint tp in result.TurnPoints)
                {
                    Console.WriteLine($"Fordulópont: {tp.Latitude} {tp.Longitude} {tp.CompletionTime:HH:mm:ss}Z");
                }
                // PhotoLanding is null when the flight reached the finish, as the
                // completed-triangle test shows.
                if (result.PhotoLanding != null)
                {
                    Console.WriteLine($"Fotós leszállás: {result.PhotoLanding.Latitude} {result.PhotoLanding.Longitude} {result.PhotoLanding.CompletionTime:HH:mm:ss}Z");
                }
                foreach (Penalty penalty in result.Penalties)
                {
                    Console.WriteLine($"Büntetés: {penalty.PenaltyCode} x{penalty.Multiplier}");
                }
                // EvaluationResultRAW is parsed as a JSON object and only its Summary field is
                // printed; text that does not parse as JSON is caught below.
                Console.WriteLine($"Összegzés: {JObject.Parse(result.EvaluationResultRAW)["Summary"]}");
                // TaskedIgc holds the prefixed lines that IgcWriter builds.
                Console.WriteLine(string.Join(Environment.NewLine, result.TaskedIgc));
                return 0;
            }
            catch (PenaltyBaseException e)
            {
                Console.Error.WriteLine(e.GetTaskerCode());
                return 1;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
