/*
 * Tests the scoring library on logs built by FlightBuilder. TaskIt is checked end to end for a
 * completed triangle, an outlanding, a free-distance flight, an engine run and each penalty
 * exception. DoMagic, FindCompletionOfTask, FlightTimeCalculator and both point calculators are
 * also called directly. Fix times follow from their index, since the first fix is at the builder's
 * FirstFix and each later fix comes 10 s after the one before.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IgcReadCore;
using IgcReadCore.Data;
using IgcReadCore.Logging;
using RALDATRO.Modules.NortefenTasker.Connector.Exceptions.Penalties;
using TaskerCore.Enumerations;
using TaskerCore.Enumerations.Results;
using TaskerCore.Evaluator;
using TaskerCore.Exceptions.Penalties;
using TaskerCore.Managers;
using TaskerCore.Models;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One class, so its tests run one at a time: TaskIt sets the shared CommonConstants.ENLLimit.
    /// </summary>
    public class TaskerCoreTests
    {
        static readonly double[][] Triangle = FlightBuilder.Triangle;

        /// <summary>
        /// Discards every message, so tests print nothing.
        /// </summary>
        class TestLogger : ICommonLogger
        {
            public void Info(string text, LogTarget target = LogTarget.Both, Guid? id = null) { }
            public void Info(object message, LogTarget target = LogTarget.Both) { }
            public void Info(string message, object data, LogTarget target = LogTarget.Both) { }
            public void Success(string text) { }
            public void Warning(string text) { }
            public void Error(string text) { }
        }

        static TaskerCore.Evaluator.TaskerCore Tasker()
        {
            return new TaskerCore.Evaluator.TaskerCore(new TestLogger());
        }

        static IgcFile Parse(string[] lines)
        {
            return new IgcReader().ParseIgc(lines);
        }

        static Task<TaskItResult> TaskIt(string[] lines, bool hasEngine = false, double handicap = 1.0)
        {
            // Free distance is always enabled here, and the handicap defaults to 1.0.
            return Tasker().TaskIt(new TaskItArguments(Parse(lines), hasEngine, handicap, true));
        }

        [Fact]
        public async Task TaskItScoresACompletedTriangle()
        {
            // The route is the declared triangle itself, so every point is flown through exactly.
            string[] lines = FlightBuilder.Lines(Triangle, Triangle);
            TaskItResult result = await TaskIt(lines);

            Assert.Equal(DistanceType.Goal, result.DistanceType);
            Assert.Equal(PathType.Closed, result.PathType);
            Assert.Equal(161.6, result.Distance);
            Assert.Equal(950, result.Score);
            // 161.6 km over the 1 h 29 min 40 s from start to finish (1.4944 h) gives 108.13 km/h.
            Assert.Equal(108.13, result.AverageSpeed, 2);
            Assert.Equal(new DateTime(2023, 7, 15, 9, 3, 0), result.StartDateTime);
            Assert.Equal(new DateTime(2023, 7, 15, 10, 32, 40), result.FinishDateTime);
            Assert.Equal(new DateTime?[] { new DateTime(2023, 7, 15, 9, 31, 50), new DateTime(2023, 7, 15, 10, 2, 10) },
                result.TurnPoints.Select(tp => tp.CompletionTime));
            // A completed flight still carries one penalty entry, with multiplier 0.
            Assert.Equal(0, result.Penalties.Single().Multiplier);
            Assert.Null(result.PhotoLanding);
            Assert.Contains("céltávként lett kiértékelve", result.EvaluationResultRAW);

            // This rebuilds a log from the original non-C lines plus TaskedIgc with the
            // five-character prefix removed, then reparses it. Because both writers use
            // thousandths of minutes, the declared points must come back equal.
            IgcTask written = Parse(lines.Where(line => !line.StartsWith("C")).Concat(result.TaskedIgc.Select(line => line.Substring(5))).ToArray()).DeclaredTask;
            IgcTask declared = Parse(lines).DeclaredTask;
            Assert.Equal(declared.Start.Point, written.Start.Point);
            Assert.Equal(declared.Turnpoints.Select(tp => tp.Point), written.Turnpoints.Select(tp => tp.Point));
            Assert.Equal(declared.Finish.Point, written.Finish.Point);
            // The first written line is the prefixed pilot header.
            Assert.Equal("LCU::HPPLTPILOT:Teszt Pilóta", result.TaskedIgc[0]);
        }

        [Fact]
        public void DoMagicScoresOneStartAndFinishAsGoal()
        {
            IgcFile igc = Parse(FlightBuilder.Lines(Triangle, Triangle));
            TaskerCore.Evaluator.TaskerCore tasker = Tasker();
            // Single() below requires exactly one start and one finish interaction and throws
            // otherwise.
            FlightTaskCompletion found = tasker.FindCompletionOfTask(igc.DeclaredTask, igc.Fixes, igc.Info.FixInterval);

            EvaluationResult result = tasker.DoMagic(new EvaluationArguments(igc.Fixes, igc.DeclaredTask, false, 1.0, null,
                found.StartCompletion.Interactions.Single(), found.FinishCompletion.Interactions.Single()));

            Assert.Equal(GoalOrFreeDistance.Goal, result.DistanceType);
            Assert.Equal(SpeedOrDistanceFlight.Speed, result.SpeedOrDistance);
            // This is the same score that TaskIt gives for this flight in the first test.
            Assert.Equal(950, result.ZALVEVIAScore);
            Assert.Equal("Hazaérő szám, ami a Rally Kupa szabályai szerint lett kiértékelve.", result.Summary);
        }

        [Fact]
        public void FindCompletionOfTaskFindsEveryPointInOrder()
        {
            IgcFile igc = Parse(FlightBuilder.Lines(Triangle, Triangle));
            FlightTaskCompletion completion = Tasker().FindCompletionOfTask(igc.DeclaredTask, igc.Fixes, igc.Info.FixInterval);
            // ComputeCompletion is called before the asserts read Result and the chosen
            // interactions.
            completion.ComputeCompletion(igc.Fixes, 1.0);

            Assert.Equal(FlightTaskCompletionOption.TaskedDistanceCompleted, completion.Result);
            Assert.Equal(InteractionDirection.Leave, completion.StartCompletion.ChosenInteraction.Direction);
            // Indices count every fix, including the ten ground fixes. Fix 191 is 1910 s after the
            // first fix (09:31:50), fix 373 is at 10:02:10 and fix 556 is at 10:32:40, matching
            // the times in the first test.
            Assert.Equal(new[] { 191, 373 }, completion.TurnpointCompletions.Select(tp => tp.ChosenInteraction.Fix.Index));
            Assert.Equal(556, completion.FinishCompletion.ChosenInteraction.Fix.Index);
        }

        [Fact]
        public void FlightTimeRunsFromTakeoffToLanding()
        {
            FlightTimeCalculator.FlightTimeResult time = new FlightTimeCalculator().CalculateFlightTime(Parse(FlightBuilder.Lines(Triangle, Triangle)).Fixes);

            // 09:01:30 is index 9, the last ground fix before the climb; the landing time is that
            // of fix 556, the finish fix.
            Assert.Equal(new DateTime(2023, 7, 15, 9, 1, 30), time.TakeOff);
            Assert.Equal(new DateTime(2023, 7, 15, 10, 32, 40), time.Landing);
        }

        [Fact]
        public void PointCalculatorsApplyHeightFactorOnlyFrom2022()
        {
            DateTime start = new DateTime(2023, 7, 15, 10, 0, 0);
            // 300 km in 3 h, 5400 m lost: Hf = 3 / 4, clamped to 0.8.
            PointCalculatorAgruments args = new PointCalculatorAgruments(true, true, 300, 5400, 1.0, start, start.AddHours(3), 50);

            PointCalculatorResult score2020 = new PointCalculator2020().CalculateZALVEVIAPoint(args);
            PointCalculatorResult score2022 = new PointCalculator2022().CalculateZALVEVIAPoint(args);

            // The 2022 score is about 0.8 × 1069 ≈ 855, and in both calculators FinalScore is 50
            // below ScoreWithoutPenalty, the last argument given.
            Assert.Equal(1069, score2020.ScoreWithoutPenalty);
            Assert.Equal(1019, score2020.FinalScore);
            Assert.Equal(855, score2022.ScoreWithoutPenalty);
            Assert.Equal(805, score2022.FinalScore);
            PointCalculatorAgruments tooShort = new PointCalculatorAgruments(true, true, 104, null, 1.05, start, null, 0);
            // 104 km with handicap 1.05 and no finish time scores 0 in both calculators.
            Assert.Equal(0, new PointCalculator2020().CalculateZALVEVIAPoint(tooShort).FinalScore);
            Assert.Equal(0, new PointCalculator2022().CalculateZALVEVIAPoint(tooShort).FinalScore);
        }

        [Fact]
        public async Task OutlandingShortOfGoalIsADistanceFlightWithPhotoLanding()
        {
            // Both coordinates are whole thousandths of minutes (47.5854 × 60000 = 2855124), so
            // they survive writing and parsing unchanged and can be compared with Equal.
            double[] field = { 47.5854, 19.073 };
            TaskItResult result = await TaskIt(FlightBuilder.Lines(Triangle, new[] { Triangle[0], Triangle[1], Triangle[2], field }));

            Assert.Equal(DistanceType.Goal, result.DistanceType);
            Assert.Equal(150.6, result.Distance);
            Assert.Equal(412, result.Score);
            Assert.Null(result.FinishDateTime);
            Assert.Equal(0, result.AverageSpeed);
            Assert.Equal(field[0], result.PhotoLanding.Latitude);
            Assert.Equal(field[1], result.PhotoLanding.Longitude);
        }

        [Fact]
        public async Task FreeDistanceKeepsTheTurnsOfAFlightAlongAMeridian()
        {
            // Fixes on one meridian are collinear, so their triangle areas are zero.
            double[][] task = { FlightBuilder.Home, new[] { 47.9, 19.0 }, FlightBuilder.Home };
            // The route reverses twice along the 19.0 meridian before returning home.
            TaskItResult result = await TaskIt(FlightBuilder.Lines(task, new[] { task[0], task[1], new[] { 47.6, 19.0 }, new[] { 48.2, 19.0 }, task[2] }));

            Assert.Equal(DistanceType.Free, result.DistanceType);
            Assert.Equal(216.8, result.Distance);
        }

        [Fact]
        public async Task EngineRunEndsTheFlightAtTheFixBeforeIt()
        {
            // The engine runs from 4800 s after takeoff, so the photo landing is the fix one 10 s
            // interval earlier and no finish is reached.
            string[] lines = FlightBuilder.Lines(Triangle, Triangle, engineFrom: 4800);
            TaskItResult result = await TaskIt(lines, hasEngine: true);

            DateTime engineOn = Parse(lines).Fixes.First(fix => fix.ENL > 0).TimeUTC;
            Assert.Equal(engineOn.AddSeconds(-10), result.PhotoLanding.CompletionTime);
            Assert.Null(result.FinishDateTime);
            Assert.Equal(140.9, result.Distance);
        }

        [Fact]
        public async Task PenaltiesStopTheEvaluation()
        {
            double[][] farStart = { new[] { 46.5, 18.0 }, Triangle[1], Triangle[2], Triangle[3] };
            // The declared start is far from the flown track.
            await Assert.ThrowsAsync<NoStartException>(() => TaskIt(FlightBuilder.Lines(farStart, Triangle)));
            // The engine is declared, but the log has no ENL extension.
            await Assert.ThrowsAsync<NoENLException>(() => TaskIt(FlightBuilder.Lines(Triangle, Triangle, withEnl: false), hasEngine: true));
            // 161.6 km is short of the 200 km minimum for handicap 2.
            await Assert.ThrowsAsync<ZeroScoreExteption>(() => TaskIt(FlightBuilder.Lines(Triangle, Triangle), handicap: 2.0));

            string[] glitch = FlightBuilder.Lines(Triangle, Triangle);
            int fix = Array.FindIndex(glitch, line => line.StartsWith("B")) + 100;
            // This moves the fix at index 100, which is airborne on the first leg at 47.5° N, to
            // 57° N while leaving its time and the rest of the line as they are.
            glitch[fix] = glitch[fix].Substring(0, 7) + "5700000N" + glitch[fix].Substring(15);
            LoggerErrorException error = await Assert.ThrowsAsync<LoggerErrorException>(() => TaskIt(glitch));
            Assert.Equal("LoggerErrorException", error.GetTaskerCode());
        }
    }
}
