/*
 * Scores an IGC flight log against its declared task. TaskIt first finds start, turnpoint and
 * finish crossings with FindCompletionOfTask. It then builds one option for each start paired with
 * each later finish, or with the engine-noise outlanding, and runs DoMagic on every option; if
 * none scores, it retries with outlanding-only options. DoMagic weighs a goal-distance reading of
 * the option against a free-distance reading, scores both through PointCalculator2022 and keeps
 * the higher. Free distance comes from simplifying the track and running Find5Points, a
 * longest-path dynamic program, twice. The static CommonConstants.ENLLimit that TaskIt writes
 * decides which crossings FindInteractionsOfWaypoint keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IgcReadCore.Data;
using TaskerCore.Helpers;
using TaskerCore.Models;
using TaskerCore.Managers;
using TaskerCore.Enumerations;
using TaskerCore.Enumerations.Converters;
using System.Threading.Tasks;
using TaskerCore.Exceptions.Penalties;
using RALDATRO.Modules.NortefenTasker.Connector.Exceptions.Penalties;
using Newtonsoft.Json;
using TaskerCore.Constants;
using IgcReadCore.Logging;

namespace TaskerCore.Evaluator
{
    /// <summary>
    /// Its only instance state is the logger. Every step works on its arguments, apart from the
    /// static ENLLimit, which TaskIt assigns and FindInteractionsOfWaypoint reads.
    /// </summary>
    public class TaskerCore : ITaskerCore
    {
        /// <summary>
        /// Receives progress messages, tagged with LogTarget.Evaluator during evaluation and
        /// LogTarget.Connector while TaskIt walks its options.
        /// </summary>
        ICommonLogger logger;

        public TaskerCore(ICommonLogger _logger)
        {
            logger = _logger;
        }

        /// <summary>
        /// Picks five fixes, in list order, that maximise the length of the route from the list's
        /// first fix through them to its last fix. Dk[i] holds the longest route from the first fix
        /// through k fixes that ends at position i, and Fk[i] holds the fix before i on that route.
        /// Each stage extends the previous one over all earlier positions j &lt; i, so every stage
        /// costs time quadratic in the list length. The returned five fixes are in route order and
        /// exclude the first and last fixes.
        /// </summary>
        private List<IgcFix> Find5Points(List<IgcFix> fixList)
        {
            // The arrays are indexed by position in fixList, not by IgcFix.Index. Example: fixes
            // A, B, C lying on a line at 0, 10 and 4 give D0 = [0, 10, 4]; then D1[2] = max(0 + 4,
            // 10 + 6) = 16, with F1[2] = B.
            double[] D0 = new double[fixList.Count];
            double[] D1 = new double[fixList.Count];
            double[] D2 = new double[fixList.Count];
            double[] D3 = new double[fixList.Count];
            double[] D4 = new double[fixList.Count];

            IgcFix[] F1 = new IgcFix[fixList.Count];
            IgcFix[] F2 = new IgcFix[fixList.Count];
            IgcFix[] F3 = new IgcFix[fixList.Count];
            IgcFix[] F4 = new IgcFix[fixList.Count];
            // Stays as this empty placeholder if no candidate in the last stage reaches a total
            // above zero.
            IgcFix lastBestFix = new IgcFix();
            double bestDistance = 0;
            // The last stage's iterations share bestDistance and lastBestFix, so each compare and
            // set is done under this lock. In the earlier stages only the inner loop of one fix
            // shares its max and bestFix, so it locks an object of its own.
            object sync = new object();

            Guid guid = Guid.NewGuid();
            IgcFix firstFixOfLog = fixList.First();

            Parallel.ForEach<IgcFix>(fixList, (fix, pls, i) =>
            {
                // The positional index i supplied by Parallel.ForEach lets each iteration write
                // only its own slot, so the distance arrays need no lock.
                D0[i] = firstFixOfLog.Point.Distance(fix.Point);
            });
            logger.Info("1/5 kör", LogTarget.Evaluator, guid);
            Parallel.ForEach<IgcFix>(fixList, (fix, pls, i) =>
            {
                double max = 0;
                IgcFix bestFix = new IgcFix();
                object iterationSync = new object();
                // Only positions before i are tried, so every route keeps the log's order. For i =
                // 0 the range is empty, and D1[0] stays 0 with the placeholder fix as its
                // predecessor.
                Parallel.For(0, (int)i, (j, state) =>
                {
                    double g1 = D0[j] + (fixList[j].Point).Distance(fix.Point);
                    lock (iterationSync)
                    {
                        // Only a strictly larger total replaces the current best, so a total of
                        // zero never records a predecessor.
                        if (g1 > max)
                        {
                            max = g1;
                            bestFix = fixList[j];
                        }
                    }
                });
                D1[i] = max;
                F1[i] = bestFix;
            });
            logger.Info("2/5 kör", LogTarget.Evaluator, guid);
            // This stage repeats the previous one, extending the D1 totals into D2 and recording
            // the predecessors in F2.
            Parallel.ForEach<IgcFix>(fixList, (fix, pls, i) =>
            {
                double max = 0;
                IgcFix bestFix = new IgcFix();
                object iterationSync = new object();
                Parallel.For(0, (int)i, j =>
                {
                    double g2 = D1[j] + (fixList[j].Point).Distance(fix.Point);
                    lock (iterationSync)
                    {
                        if (g2 > max)
                        {
                            max = g2;
                            bestFix = fixList[j];
                        }
                    }
                });
                D2[i] = max;
                F2[i] = bestFix;
            });
            logger.Info("3/5 kör", LogTarget.Evaluator, guid);
            Parallel.ForEach<IgcFix>(fixList, (fix, pls, i) =>
            {
                double max = 0;
                IgcFix bestFix = new IgcFix();
                object iterationSync = new object();
                Parallel.For(0, (int)i, j =>
                {
                    double g3 = D2[j] + (fixList[j].Point).Distance(fix.Point);
                    lock (iterationSync)
                    {
                        if (g3 > max)
                        {
                            max = g3;
                            bestFix = fixList[j];
                        }
                    }
                });
                D3[i] = max;
                F3[i] = bestFix;
            });
            logger.Info("4/5 kör", LogTarget.Evaluator, guid);
            // This is the fourth extension; D4[i] is the longest route that reaches position i
            // after four earlier chosen fixes.
            Parallel.ForEach<IgcFix>(fixList, (fix, pls, i) =>
            {
                double max = 0;
                IgcFix bestFix = new IgcFix();
                object iterationSync = new object();
                Parallel.For(0, (int)i, j =>
                {
                    double g4 = D3[j] + (fixList[j].Point).Distance(fix.Point);
                    lock (iterationSync)
                    {
                        if (g4 > max)
                        {
                            max = g4;
                            bestFix = fixList[j];
                        }
                    }
                });
                D4[i] = max;
                F4[i] = bestFix;
            });
            logger.Info("5/5 kör", LogTarget.Evaluator, guid);
            IgcFix lastFixOfLog = fixList.Last();
            // The last leg is fixed to the final fix. Each position i scores D4[i] plus its
            // distance to that fix, and the overall maximum across all iterations picks the fifth
            // returned fix.
            Parallel.ForEach<IgcFix>(fixList, (fix, pls, i)
                    =>
                {
                    double m5 = D4[i] + fix.Point.Distance(lastFixOfLog.Point);
                    lock (sync)
                    {
                        if (m5 > bestDistance)
                        {
                            bestDistance = m5;
                            lastBestFix = fix;
                        }
                    }
                });

            // The route is rebuilt backwards. Each IndexOf finds the chosen fix's position so the
            // previous stage's predecessor array can be read there, and Insert(0) keeps the list
            // in route order. Example: if the fifth fix sits at position 40 and F4[40] sits at
            // position 31, then F3[31] supplies the third fix.
            List<IgcFix> ret = new List<IgcFix>() { lastBestFix };
            int bestIndex = fixList.IndexOf(lastBestFix);
            IgcFix f5 = F4[bestIndex];
            ret.Insert(0, f5);
            bestIndex = fixList.IndexOf(f5);
            IgcFix f4 = F3[bestIndex];
            ret.Insert(0, f4);
            bestIndex = fixList.IndexOf(f4);
            IgcFix f3 = F2[bestIndex];
            ret.Insert(0, f3);
            bestIndex = fixList.IndexOf(f3);
            IgcFix f2 = F1[bestIndex];
            ret.Insert(0, f2);
            return ret;
        }

        /// <summary>
        /// Evaluates one option, a given start with a finish crossing or an ENL outlanding, and
        /// returns the higher-scoring of its goal and free distance readings. The first block
        /// handles options that have a finish crossing. The second block handles options without
        /// one, and also options whose task was not completed while free distance is disallowed.
        /// Each candidate is scored through CalculateZALVEVIAPoint and gets both scores through
        /// SetSummary.
        /// </summary>
        public EvaluationResult DoMagic(EvaluationArguments args)
        {
            EvaluationResult result = null;

            List<IgcFix> fixList = args.FixList;
            IgcTask declaredTask = args.DeclaredTask;
            bool isFreeDistanceAllowed = args.IsFreeDistanceAllowed;
            double handicap = args.Handicap;
            IgcFix enlOutlanding = args.EnlOutlanding;
            WaypointInteraction start = args.Start;
            WaypointInteraction finish = args.Finish;

            IPointCalculator pointCalculator = new PointCalculator2022();

            if (finish != null)
            {
                logger.Info("Teljesítés felmérése a megadott indulással és érkezéssel...", LogTarget.Evaluator);
            }
            else
            {
                logger.Info("Teljesítés felmérése a megadott indulással...", LogTarget.Evaluator);
            }
            // Only the supplied start and finish are recorded as crossings here. ComputeCompletion
            // runs before completion.Result, the turnpoints' ChosenInteraction and
            // VirtualOutlanding are read below.
            FlightTaskCompletion completion = FindCompletionOfTaskBetweenStartAndFinish(declaredTask, fixList, enlOutlanding, start, finish);
            completion.ComputeCompletion(fixList, handicap);


            // This flag is set when a finish exists but no goal reading was made and free distance
            // is disallowed. It lets the second block run as a fallback for such an option.
            bool isStartFreeDistance = false;


            // Ez a rész foglalkozik a hazaérős távval, amikor valaki hazaérő konfigurációval berepülte a céltávot
            // és így sikerült elfogyasztania a céltáv helyett egy szabad távot.
            if (completion.FinishCompletion.Interactions.Any())
            {
                logger.Success("Hazaérő szám...");
                EvaluationResult goalDistanceResult = null;
                int goalDistanceScore = 0;
                // A goal reading needs the task completed and at most five turnpoints. With more
                // turnpoints, only free distance can score in this block.
                if (completion.Result == FlightTaskCompletionOption.TaskedDistanceCompleted && completion.FlightTask.Turnpoints.Count <= 5)
                {
                    logger.Success("Céltáv megrepülve...");
                    goalDistanceResult = EvaluateCompletedGoalDistance(completion);
                    PointCalculatorAgruments pointCalculatorAgruments = new PointCalculatorAgruments(declaredTask, goalDistanceResult, handicap, null, null);
                    goalDistanceScore = pointCalculator.CalculateZALVEVIAPoint(pointCalculatorAgruments).FinalScore;
                    goalDistanceResult.SetScore(goalDistanceScore);
                    logger.Success("Céltáv kiértékelve...");

                }
                else if (!isFreeDistanceAllowed)
                {
                    isStartFreeDistance = true;
                }

                var freeDistanceScore = 0;
                EvaluationResult freeDistanceResult = null;
                if (isFreeDistanceAllowed)
                {
                    logger.Info("Ellenőrzés szabad távként...", LogTarget.Evaluator);
                    freeDistanceResult = EvaluateCompletedFreeDistance(fixList, declaredTask, start, finish, true);
                    PointCalculatorAgruments pointCalculatorAgruments = new PointCalculatorAgruments(declaredTask, freeDistanceResult, handicap, null, null);
                    freeDistanceScore = pointCalculator.CalculateZALVEVIAPoint(pointCalculatorAgruments).FinalScore;
                    freeDistanceResult.SetScore(freeDistanceScore);
                    logger.Success("Szabad táv kiértékelve!");
                }
                if (goalDistanceResult != null || freeDistanceResult != null)
                {
                    // Free distance wins only with a strictly higher score or when no goal reading
                    // exists. Example: free 800 against goal 800 keeps the goal result, while a
                    // free score of 0 with no goal reading still returns the free result.
                    result = freeDistanceScore > goalDistanceScore || goalDistanceResult == null ? freeDistanceResult : goalDistanceResult;
                    result.SetSummary(freeDistanceScore, goalDistanceScore, completion.Result, isFreeDistanceAllowed);
                }
            }


            // Ez a rész a hazaérősön kívül fut, illetve fallbackként, ha nem találtunk hazaérőt.
            if (!completion.FinishCompletion.Interactions.Any() | isStartFreeDistance)
            {

                // This block runs when the option has no finish crossing, or when the flag above
                // sent it here.
                logger.Warning("Terepes szám...");
                EvaluationResult goalDistanceOutlandingResult = null;
                int goalDistanceOutlandingScore = 0;

                // Any identified task with at most five turnpoints gets a partial goal-distance
                // reading, built from the turnpoints it did round.
                if (completion.Result != FlightTaskCompletionOption.NoTask && completion.FlightTask.Turnpoints.Count <= 5)
                {
                    logger.Info("Taszk azonosítva, kiértékelés céltávként...", LogTarget.Evaluator);
                    goalDistanceOutlandingResult = EvaluateOutlandingAsGoalDistance(fixList, completion);
                    PointCalculatorAgruments calculatorAgruments = new PointCalculatorAgruments(declaredTask, goalDistanceOutlandingResult, handicap, null, null);
                    goalDistanceOutlandingScore = pointCalculator.CalculateZALVEVIAPoint(calculatorAgruments).FinalScore;
                    goalDistanceOutlandingResult.SetScore(goalDistanceOutlandingScore);
                    logger.Success("Céltáv kiértékelve" + (isFreeDistanceAllowed ? ", ellenőrzés szabad távként..." : "!"));
                }
                else if (isFreeDistanceAllowed)
                {
                    logger.Warning("Nem volt értékelhető taszk deklarálva, kiértékelés szabad távként...");

                }
                else
                {
                    // Reached when there is neither a scorable task nor permission for free
                    // distance. The exception leaves DoMagic and also TaskIt, which calls it
                    // without a catch.
                    throw new Exception("A repülést nem lehetett céltávként kiértékelni, a szabad távos értékelés viszont nincs engedélyezve!\r\nA kiértékelés leáll!");
                }

                if (isFreeDistanceAllowed)
                {
                    EvaluationResult freeDistanceOutlandingResult = EvaluateOutlandingAsFreeDistance(fixList, declaredTask, start, enlOutlanding);
                    freeDistanceOutlandingResult.SpeedOrDistance = SpeedOrDistanceFlight.Distance;
                    PointCalculatorAgruments calculatorAgruments = new PointCalculatorAgruments(declaredTask, freeDistanceOutlandingResult, handicap, null, null);
                    int freeDistanceOutlandingScore = pointCalculator.CalculateZALVEVIAPoint(calculatorAgruments).FinalScore;
                    freeDistanceOutlandingResult.SetScore(freeDistanceOutlandingScore);
                    logger.Success("Szabad táv kiértékelve!");
                    // The free reading is taken when it scores strictly higher, when no goal
                    // reading exists, or when both score zero. Example: goal 0 and free 0 returns
                    // the free result; goal 500 and free 500 returns the goal result.
                    result = freeDistanceOutlandingScore > goalDistanceOutlandingScore || goalDistanceOutlandingResult == null || (freeDistanceOutlandingScore == 0 && goalDistanceOutlandingScore == 0) ? freeDistanceOutlandingResult : goalDistanceOutlandingResult;
                    result.SetSummary(freeDistanceOutlandingScore, goalDistanceOutlandingScore, completion.Result, isFreeDistanceAllowed);
                }
                else
                {
                    // The goal reading cannot be null here, because without a task and without
                    // free distance the throw above has already ended the method.
                    result = goalDistanceOutlandingResult;
                    result.SetSummary(0, goalDistanceOutlandingScore, completion.Result, isFreeDistanceAllowed);
                }

            }
            return result;
        }


        /// <summary>
        /// Chooses one entry crossing for each turnpoint. The choice must be in time order, carry
        /// the least total sector penalty and, among those, be the earliest. Start and finish are
        /// copied straight from the completion.
        /// </summary>
        private EvaluationResult EvaluateCompletedGoalDistance(FlightTaskCompletion completion)
        {
            EvaluationResult evaluationResult = new EvaluationResult();
            evaluationResult.Start = new EvaluationWaypointCompletion(completion.StartCompletion);
            evaluationResult.Finish = new EvaluationWaypointCompletion(completion.FinishCompletion);
            List<List<EvaluationWaypointCompletion>> listsOfCandidates = new List<List<EvaluationWaypointCompletion>>();


            foreach (WaypointCompletion tp in completion.TurnpointCompletions)
            {
                // Only Enter crossings count as candidates for rounding a turnpoint.
                listsOfCandidates.Add(tp.Interactions.Where(i => i.Direction == InteractionDirection.Enter).Select(i => new EvaluationWaypointCompletion(tp.Point, i)).ToList());
            }

            // Every combination is one possible rounding, with one candidate taken from each
            // turnpoint's list, walked in turnpoint order by the loop below.
            var combinations = listsOfCandidates.CartesianProduct<EvaluationWaypointCompletion>();
            List<List<EvaluationWaypointCompletion>> orderedTasks = new List<List<EvaluationWaypointCompletion>>();
            foreach (IEnumerable<EvaluationWaypointCompletion> possibleTask in combinations)
            {
                // The fix indices must strictly increase along the combination, and since the
                // counter starts at 0 the first index must be above 0. Example: TP1 entered at 100
                // or 300 and TP2 at 200 keeps only (100, 200).
                int i = 0;
                bool inOrder = true;
                foreach (EvaluationWaypointCompletion enter in possibleTask)
                {
                    if (enter.ChosenInteraction.Fix.Index > i)
                    {
                        i = enter.ChosenInteraction.Fix.Index;
                        continue;
                    }
                    inOrder = false;
                    break;
                }
                if (inOrder)
                {
                    orderedTasks.Add(possibleTask.ToList());
                    continue;
                }
            }
            // Keeps every ordered combination that ties on the lowest summed SectorPenalty; a
            // strictly lower sum discards the earlier ties.
            int minSectorPenalty = int.MaxValue;
            List<List<EvaluationWaypointCompletion>> minSectorPenaltyPoints = new List<List<EvaluationWaypointCompletion>>();
            foreach (var possibleTask in orderedTasks)
            {
                int sectorPenalty = possibleTask.Select(i => i.SectorPenalty).Sum();
                if (sectorPenalty <= minSectorPenalty)
                {
                    if (sectorPenalty < minSectorPenalty)
                    {
                        minSectorPenaltyPoints.Clear();
                    }
                    minSectorPenaltyPoints.Add(possibleTask);
                    minSectorPenalty = sectorPenalty;
                }
            }
            // Among the penalty ties, the smallest sum of fix indices wins, and the first such
            // combination is kept on equal sums. The list stays empty if no combination was in
            // order.
            List<EvaluationWaypointCompletion> bestTPList = new List<EvaluationWaypointCompletion>();
            int bestSum = int.MaxValue;
            foreach (var possibleTask in minSectorPenaltyPoints)
            {
                int sum = 0;
                foreach (EvaluationWaypointCompletion enter in possibleTask)
                {
                    sum += enter.ChosenInteraction.Fix.Index;
                }
                if (sum < bestSum)
                {
                    bestTPList = possibleTask;
                    bestSum = sum;
                }
            }
            evaluationResult.Turnpoints = bestTPList;
            evaluationResult.DistanceType = GoalOrFreeDistance.Goal;
            evaluationResult.SpeedOrDistance = SpeedOrDistanceFlight.Speed;
            return evaluationResult;
        }

        /// <summary>
        /// Finds the longest five-turnpoint route between the start and the finish (or the end of
        /// the log) in two passes. The first pass runs Find5Points on a track thinned to 20 percent
        /// of its fixes. The second pass reruns it on the real fixes near those five points. The
        /// declared start point, and optionally the declared finish point, anchor both ends of the
        /// route.
        /// </summary>
        private EvaluationResult EvaluateCompletedFreeDistance(List<IgcFix> fixList, IgcTask originalTask, WaypointInteraction start, WaypointInteraction finish = null, bool addDeclaredFinishPoint = false)
        {
            int finishIndex = finish != null ? finish.Fix.Index : int.MaxValue;
            // The range is inclusive at both ends. This is a deferred query, so each later use of
            // modifiedList filters fixList again.
            IEnumerable<IgcFix> modifiedList = fixList.Where(fix => fix.Index >= start.Fix.Index && fix.Index <= finishIndex);
            List<IgcFix> simplifiedTrack = new List<IgcFix>(modifiedList);
            // Example: 1234 fixes give round(246.8) = 247 points. Math.Round rounds halves to even
            // here, so 12.5 becomes 12.
            int pointLimit = Convert.ToInt32(Math.Round(simplifiedTrack.Count * 0.2));
            var VW = new VisvalingamWhyatt(logger);
            simplifiedTrack = VW.DoAlgorithm(simplifiedTrack, pointLimit);
            // Find5Points anchors on the list's first and last entries, so placing the declared
            // start point first measures the route from it. The synthetic Index of 1 puts it
            // before the track's fixes.
            simplifiedTrack.Insert(0, new IgcFix { Point = originalTask.Start.Point, Index = 1 });

            if (addDeclaredFinishPoint)
            {
                simplifiedTrack.Add(new IgcFix { Point = originalTask.Finish.Point, Index = int.MaxValue });
            }

            logger.Info("AAT fordulópontok keresése...", LogTarget.Evaluator);
            // These five points are only approximate, because they come from the thinned track.
            List<IgcFix> aatCenters = Find5Points(simplifiedTrack);
            // The radius is in whatever unit Point.Distance returns.
            double radius = 1000;
            // Each region keeps real fixes within the radius of one center that lie after the
            // previous center and before the next, judged by Index. This stops a region from
            // reaching across the route's order.
            IEnumerable<IgcFix> AATRegion12 = modifiedList.Where(fix => aatCenters.ElementAt(0).Point.Distance(fix.Point) < radius && fix.Index < aatCenters.ElementAt(1).Index);
            IEnumerable<IgcFix> AATRegion23 = modifiedList.Where(fix => aatCenters.ElementAt(1).Point.Distance(fix.Point) < radius && fix.Index > aatCenters.ElementAt(0).Index && fix.Index < aatCenters.ElementAt(2).Index);
            IEnumerable<IgcFix> AATRegion34 = modifiedList.Where(fix => aatCenters.ElementAt(2).Point.Distance(fix.Point) < radius && fix.Index > aatCenters.ElementAt(1).Index && fix.Index < aatCenters.ElementAt(3).Index);
            IEnumerable<IgcFix> AATRegion45 = modifiedList.Where(fix => aatCenters.ElementAt(3).Point.Distance(fix.Point) < radius && fix.Index > aatCenters.ElementAt(2).Index && fix.Index < aatCenters.ElementAt(4).Index);
            IEnumerable<IgcFix> AATRegion56 = modifiedList.Where(fix => aatCenters.ElementAt(4).Point.Distance(fix.Point) < radius && fix.Index > aatCenters.ElementAt(3).Index);
            // Union removes fixes that fall into two overlapping regions, and ordering by Index
            // restores log order for the second pass.
            var AATCloseFixes = AATRegion12.Union(AATRegion23).Union(AATRegion34).Union(AATRegion45).Union(AATRegion56).OrderBy(fix => fix.Index).ToList();

            logger.Info("AAT szektorokban keresés...", LogTarget.Evaluator);
            // The same anchors as in the first pass are added again, since the regions hold only
            // track fixes.
            AATCloseFixes.Insert(0, new IgcFix { Point = originalTask.Start.Point, Index = 1 });

            if (addDeclaredFinishPoint)
            {
                AATCloseFixes.Add(new IgcFix { Point = originalTask.Finish.Point, Index = int.MaxValue });
            }
            else
            {
                // Without a declared finish, the route must end at the track's last fix in range,
                // so that fix is appended unless it already appears in a region.
                if (!AATCloseFixes.Contains(modifiedList.Last()))
                {
                    AATCloseFixes.Add(modifiedList.Last());
                }
            }


            // The second pass chooses among real fixes near the first-pass centers, which refines
            // where the route's points lie.
            simplifiedTrack = Find5Points(AATCloseFixes);
            // A route point that coincides with the start crossing's fix is moved to the next fix.
            // Single throws unless exactly one fix carries that next index.
            if (simplifiedTrack.First().Index == start.Fix.Index)
            {
                simplifiedTrack.Remove(simplifiedTrack.First());
                simplifiedTrack.Insert(0, fixList.Single(fix => fix.Index == start.Fix.Index + 1));
            }
            EvaluationResult result = new EvaluationResult(originalTask.Start, start, simplifiedTrack, originalTask.Finish, finish);
            result.DistanceType = GoalOrFreeDistance.Free;
            result.SpeedOrDistance = SpeedOrDistanceFlight.Speed;
            // A distance above UnrealisticDistance is rejected as a LoggerErrorException rather
            // than being scored.
            if (result.TaskDistance > CommonConstants.UnrealisticDistance)
            {
                throw new LoggerErrorException();
            }
            return result;
        }

        /// <summary>
        /// Scores an uncompleted task by the turnpoints rounded so far plus partial credit on the
        /// first leg it did not finish. That credit is the leg length minus the distance that still
        /// separated the landing-side fix from the next point. remainingDistance is accumulated but
        /// not used in the result.
        /// </summary>
        private EvaluationResult EvaluateOutlandingAsGoalDistance(List<IgcFix> fixList, FlightTaskCompletion completion)
        {
            double remainingDistance = 0;
            double completedDistance = 0;

            WaypointCompletion lastRoundedPoint = completion.StartCompletion;
            WaypointCompletion lastPoint = completion.StartCompletion;
            WaypointCompletion firstNotRoundedPoint = null;
            // A turnpoint counts as rounded when it has a ChosenInteraction, and it adds its
            // distance from the last rounded point. A rounded turnpoint that follows a skipped one
            // still adds its distance.
            foreach (WaypointCompletion tp in completion.TurnpointCompletions)
            {
                if (tp.ChosenInteraction != null)
                {
                    completedDistance += tp.Point.Point.Distance(lastRoundedPoint.Point.Point);
                    lastRoundedPoint = tp;
                    lastPoint = tp;
                    continue;
                }
                remainingDistance += tp.Point.Point.Distance(lastRoundedPoint.Point.Point);
                lastPoint = tp;
                if (firstNotRoundedPoint == null)
                {
                    firstNotRoundedPoint = tp;
                }
            }
            // With every turnpoint rounded, the unfinished leg is the one to the finish.
            if (firstNotRoundedPoint is null)
            {
                firstNotRoundedPoint = completion.FinishCompletion;
            }
            remainingDistance += completion.FinishCompletion.Point.Point.Distance(lastPoint.Point.Point);
            // With a virtual outlanding, later fixes are ignored when the closest approach is
            // sought.
            int maxIndex = completion.VirtualOutlanding == null ? int.MaxValue : completion.VirtualOutlanding.Index;
            // Among fixes after the last rounded point's crossing, the one closest to the next
            // unrounded point counts as the outlanding. If there is none, the crossing fix itself
            // is used.
            IgcFix outlandingFix = fixList.Where(fix => fix.Index > lastRoundedPoint.ChosenInteraction.Fix.Index && fix.Index <= maxIndex).ToList().OrderBy(fix => fix.Point.Distance(firstNotRoundedPoint.Point.Point)).FirstOrDefault();
            if (outlandingFix is null)
            {
                outlandingFix = lastRoundedPoint.ChosenInteraction.Fix;
            }

            double outlandingDistance = firstNotRoundedPoint.Point.Point.Distance(outlandingFix.Point);
            // Example: a 50-unit leg with the closest fix 20 units short of the next point earns
            // 30. A fix 60 units away earns 0, because of the Math.Max.
            double partialChunk = Math.Max(firstNotRoundedPoint.Point.Point.Distance(lastRoundedPoint.Point.Point) - outlandingDistance, 0);
            EvaluationResult evaluationResult = new EvaluationResult();
            evaluationResult.Start = new EvaluationWaypointCompletion(completion.StartCompletion);
            List<EvaluationWaypointCompletion> turnpoints = new List<EvaluationWaypointCompletion>();
            foreach (WaypointCompletion f in completion.TurnpointCompletions)
            {
                turnpoints.Add(new EvaluationWaypointCompletion(f));
            }
            evaluationResult.Turnpoints = turnpoints;
            evaluationResult.DistanceType = GoalOrFreeDistance.Goal;
            evaluationResult.SpeedOrDistance = SpeedOrDistanceFlight.Distance;
            evaluationResult.SetDistance(completedDistance + partialChunk);
            evaluationResult.Finish = new EvaluationWaypointCompletion(completion.FinishCompletion);
            evaluationResult.PhotoLanding = outlandingFix;
            return evaluationResult;
        }

        /// <summary>
        /// Scores an outlanding as free distance. The route runs from the start to the ENL
        /// outlanding, or to the log's last fix. The outlanding point is the fix farthest from the
        /// last turnpoint after it.
        /// </summary>
        private EvaluationResult EvaluateOutlandingAsFreeDistance(List<IgcFix> fixList, IgcTask declaredTask, WaypointInteraction start, IgcFix enlOutlanding)
        {
            int lastIndex = enlOutlanding == null ? fixList.Last().Index : enlOutlanding.Index;
            // A synthetic Enter crossing at the end fix bounds the search. Single throws unless
            // exactly one fix has that index, and the declared finish point is not appended.
            EvaluationResult completion = EvaluateCompletedFreeDistance(fixList, declaredTask, start, new WaypointInteraction(fixList.Single(f => f.Index == lastIndex), InteractionDirection.Enter));
            IgcFix lastTp = completion.Turnpoints.Last().ChosenInteraction.Fix;
            // The window runs from after the last turnpoint up to the end fix. First throws if no
            // fix lies in that window.
            IgcFix outlandingFix = fixList.Where(fix => fix.Index > lastTp.Index && fix.Index <= lastIndex).OrderByDescending(fix => lastTp.Point.Distance(fix.Point)).First();
            // The finish is reset to the declared finish point with no crossing, since the flight
            // did not reach it.
            completion.Finish = new EvaluationWaypointCompletion(declaredTask.Finish, null);
            completion.PhotoLanding = outlandingFix;
            completion.DistanceType = GoalOrFreeDistance.Free;
            completion.SpeedOrDistance = SpeedOrDistanceFlight.Distance;
            return completion;
        }


        /// <summary>
        /// Collects every plausible start Leave, turnpoint crossing and finish Enter over the whole
        /// log, then prunes them by timing. Starts more than 30 minutes before landing and at least
        /// 100 altitude units above the first fix survive. Finishes more than 30 minutes after some
        /// start survive. Of finishes closer than 3 minutes within the last 10 minutes before
        /// landing, only the earliest is kept.
        /// </summary>
        public FlightTaskCompletion FindCompletionOfTask(IgcTask task, IEnumerable<IgcFix> fixList, int fixInterval)
        {
            FlightTaskCompletion completion = new FlightTaskCompletion(task);
            // The prefilter margin keeps fixes just outside each zone, so that crossings can be
            // detected against them. Example: a fix interval of 4 gives a margin of 320.
            int maxError = 80 * fixInterval;
            IOrderedEnumerable<IgcFix> possibleStarts = fixList.Where(fix => fix.Point.DistanceOnSphere(task.Start.Point) < CommonConstants.StartPenaltyRadius + maxError).OrderBy(fix => fix.Index);
            completion.StartCompletion.Interactions.AddRange(FindInteractionsOfWaypoint(task.Start, possibleStarts, true));
            // A start counts only when the track leaves the start zone.
            completion.StartCompletion.Interactions = completion.StartCompletion.Interactions.Where(i => i.Direction == InteractionDirection.Leave).ToList();
            IOrderedEnumerable<IgcFix> possibleFinishes = fixList.Where(fix => fix.Point.DistanceOnSphere(task.Finish.Point) < CommonConstants.PenaltyRadius + maxError).OrderBy(fix => fix.Index);
            completion.FinishCompletion.Interactions.AddRange(FindInteractionsOfWaypoint(task.Finish, possibleFinishes, false));
            completion.FinishCompletion.Interactions = completion.FinishCompletion.Interactions.Where(i => i.Direction == InteractionDirection.Enter).ToList();
            foreach (var tp in task.Turnpoints)
            {
                // Turnpoints keep both Enter and Leave crossings, and only Enter ones are used
                // later when rounding is chosen.
                IOrderedEnumerable<IgcFix> tpFixes = fixList.Where(fix => fix.Point.DistanceOnSphere(tp.Point) < CommonConstants.PenaltyRadius + maxError).OrderBy(fix => fix.Index);
                List<WaypointInteraction> tpInteractions = FindInteractionsOfWaypoint(tp, tpFixes);
                // Single throws unless the task's turnpoint Id appears exactly once among the
                // completion's turnpoints.
                completion.TurnpointCompletions.Single(tcp => tcp.Point.Id == tp.Id).Interactions = tpInteractions;
            }
            List<WaypointInteraction> finish = new List<WaypointInteraction>();
            // Any start more than 30 minutes earlier qualifies a finish, including starts that the
            // altitude rule below removes.
            foreach (WaypointInteraction fi in completion.FinishCompletion.Interactions)
            {
                if (completion.StartCompletion.Interactions.Any(s => fi.Fix.TimeUTC - s.Fix.TimeUTC > TimeSpan.FromMinutes(30.0)))
                {
                    finish.Add(fi);
                }
            }
            completion.FinishCompletion.Interactions = finish;
            List<WaypointInteraction> start = new List<WaypointInteraction>();
            FlightTimeCalculator calculator = new FlightTimeCalculator();
            // The landing time comes from FlightTimeCalculator and bounds both the start filter
            // and the outlanding window.
            DateTime landingTime = calculator.CalculateFlightTime(fixList).Landing;
            foreach (WaypointInteraction s2 in completion.StartCompletion.Interactions)
            {
                if (landingTime - s2.Fix.TimeUTC > TimeSpan.FromMinutes(30.0) && s2.Fix.Point.Altitude - fixList.First().Point.Altitude >= 100)
                {
                    start.Add(s2);
                }
            }
            completion.StartCompletion.Interactions = start;
            // This is deferred over the finish list, which is also the completion's
            // FinishCompletion.Interactions. Removals below therefore shrink both the later Any
            // checks and the returned completion.
            IEnumerable<WaypointInteraction> possibleOutlandings = finish.Where(f => landingTime - f.Fix.TimeUTC < TimeSpan.FromMinutes(10.0));
            foreach (var possibleOutlanding in possibleOutlandings.OrderByDescending(f => f.Fix.TimeUTC))
            {
                // Latest finishes are checked first. A finish is dropped when another one with the
                // same penalty flag lies under 3 minutes earlier. Example: finishes at 14:50 and
                // 14:52 with landing at 14:55 drop 14:52 and keep 14:50.
                if (possibleOutlandings.Any(f => f.Fix.TimeUTC < possibleOutlanding.Fix.TimeUTC && f.Fix.TimeUTC > possibleOutlanding.Fix.TimeUTC - TimeSpan.FromMinutes(3.0) && f.WithPenalty == possibleOutlanding.WithPenalty))
                {
                    var fs = finish.Single(f => f.Fix.Index == possibleOutlanding.Fix.Index);
                    finish.Remove(fs);
                }
            }
            return completion;
        }

        /// <summary>
        /// Finds zone crossings among nearbyFixes. The fix recorded for a crossing is always the
        /// one inside the zone, and its neighbour by Index must be outside. Penalty-zone crossings
        /// are added flagged, unless a cylinder crossing within 30 seconds already covers them.
        /// Leave and Enter pairs that look like circling are then removed.
        /// </summary>
        private List<WaypointInteraction> FindInteractionsOfWaypoint(Waypoint waypoint, IEnumerable<IgcFix> nearbyFixes, bool isStart = false)
        {
            List<WaypointInteraction> toBeReturned = new List<WaypointInteraction>();
            List<IgcFix> insideZone = new List<IgcFix>();
            List<IgcFix> insidePenaltyZone = new List<IgcFix>();
            if (!isStart)
            {
                insideZone = (from fix in nearbyFixes
                              where fix.Point.Distance(waypoint.Point) <= CommonConstants.CylinderRadius
                              select fix).ToList();
                insidePenaltyZone = (from fix in nearbyFixes
                                     where fix.Point.Distance(waypoint.Point) <= CommonConstants.PenaltyRadius
                                     select fix).ToList();
            }
            else
            {
                insideZone = (from fix in nearbyFixes
                              where fix.Point.Distance(waypoint.Point) <= CommonConstants.StartCylinderRadius
                              select fix).ToList();
                insidePenaltyZone = (from fix in nearbyFixes
                                     where fix.Point.Distance(waypoint.Point) <= CommonConstants.StartPenaltyRadius
                                     select fix).ToList();
            }

            // Outside means within nearbyFixes but not in the zone. A neighbour missing from
            // nearbyFixes therefore yields no crossing, which is why callers pass a wider ring.
            List<IgcFix> outsideZone = (from fix in nearbyFixes
                                        where !insideZone.Contains(fix)
                                        select fix).ToList();
            List<IgcFix> outsidePenaltyZone = (from fix in nearbyFixes
                                               where !insidePenaltyZone.Contains(fix)
                                               select fix).ToList();
            // A Leave is an inside fix whose next index lies outside; an Enter is an inside fix
            // whose previous index lies outside.
            List<IgcFix> leavePoints = (from f1 in insideZone
                                        where outsideZone.Any(f2 => f2.Index == f1.Index + 1)
                                        select f1).ToList();
            List<IgcFix> EnterPoints = (from f1 in insideZone
                                        where outsideZone.Any(f2 => f2.Index == f1.Index - 1)
                                        select f1).ToList();
            List<IgcFix> leavePointsPenalty = (from f1 in insidePenaltyZone
                                               where outsidePenaltyZone.Any(f2 => f2.Index == f1.Index + 1)
                                               select f1).ToList();
            List<IgcFix> EnterPointsPenalty = (from f1 in insidePenaltyZone
                                               where outsidePenaltyZone.Any(f2 => f2.Index == f1.Index - 1)
                                               select f1).ToList();

            if (!leavePoints.IsNullOrEmpty())
            {
                // Crossings made at or above ENLLimit, which is set in TaskIt, are discarded.
                leavePoints = leavePoints.Where(lp => lp.ENL < CommonConstants.ENLLimit).ToList();
                toBeReturned.AddRange(leavePoints.Select(lp => new WaypointInteraction(lp, InteractionDirection.Leave)).ToList());
            }
            if (!EnterPoints.IsNullOrEmpty())
            {
                EnterPoints = EnterPoints.Where(ep => ep.ENL < CommonConstants.ENLLimit).ToList();
                toBeReturned.AddRange(EnterPoints.Select(ep => new WaypointInteraction(ep, InteractionDirection.Enter)).ToList());
            }
            if (!leavePointsPenalty.IsNullOrEmpty())
            {
                leavePointsPenalty = leavePointsPenalty.Where(lp => lp.ENL < CommonConstants.ENLLimit).ToList();
                var leavePointsInteraction = leavePointsPenalty.Select(lp => new WaypointInteraction(lp, InteractionDirection.Leave, true));
                // A penalty Leave is dropped when a cylinder Leave at an earlier index lies no
                // more than 30 seconds before it.
                leavePointsInteraction = leavePointsInteraction.Where(i1 => !toBeReturned.Any(i2 => i2.Direction == InteractionDirection.Leave && i2.Fix.Index < i1.Fix.Index && i2.Fix.TimeUTC >= i1.Fix.TimeUTC.AddMinutes(-0.5))).ToList();
                toBeReturned.AddRange(leavePointsInteraction);
            }
            if (!EnterPointsPenalty.IsNullOrEmpty())
            {
                EnterPointsPenalty = EnterPointsPenalty.Where(ep => ep.ENL < CommonConstants.ENLLimit).ToList();
                var enterPointsInteraction = EnterPointsPenalty.Select(ep => new WaypointInteraction(ep, InteractionDirection.Enter, true));
                // A penalty Enter is dropped when a cylinder Enter at a later index follows within
                // 30 seconds. Penalty Leaves are excluded from this check by the Direction test.
                enterPointsInteraction = enterPointsInteraction.Where(i1 => !toBeReturned.Any(i2 => i2.Direction == InteractionDirection.Enter && i2.Fix.Index > i1.Fix.Index && i2.Fix.TimeUTC <= i1.Fix.TimeUTC.AddMinutes(0.5))).ToList();
                toBeReturned.AddRange(enterPointsInteraction);
            }
            toBeReturned = toBeReturned.OrderBy(i => i.Fix.Index).ToList();
            // A Leave and a later Enter under 45 seconds apart, with the same penalty flag, form a
            // pair. Example: a Leave at 12:00:00 and an Enter at 12:00:30 form one.
            bool IsCirclingPair(WaypointInteraction l, WaypointInteraction e) => e.Direction == InteractionDirection.Enter && e.Fix.Index > l.Fix.Index && e.Fix.TimeUTC < l.Fix.TimeUTC.AddSeconds(45.0) && l.WithPenalty == e.WithPenalty;
            // Pairs are removed one at a time, taking the first Leave in index order and its first
            // matching Enter, until no pair remains.
            while (true)
            {
                WaypointInteraction circlingLeave = toBeReturned.FirstOrDefault(l => l.Direction == InteractionDirection.Leave && toBeReturned.Any(e => IsCirclingPair(l, e)));
                if (circlingLeave is null)
                {
                    break;
                }
                WaypointInteraction circlingEnter = toBeReturned.First(e => IsCirclingPair(circlingLeave, e));
                toBeReturned.Remove(circlingLeave);
                toBeReturned.Remove(circlingEnter);
            }
            return toBeReturned;
        }

        /// <summary>
        /// Builds a completion around a chosen start and an optional finish, recording the
        /// turnpoint crossings. An ENL outlanding cuts the turnpoint crossings off at its index.
        /// </summary>
        private FlightTaskCompletion FindCompletionOfTaskBetweenStartAndFinish(IgcTask task, List<IgcFix> fixList, IgcFix enlOutlanding, WaypointInteraction start, WaypointInteraction finish = null)
        {
            FlightTaskCompletion completion = new FlightTaskCompletion(task);

            completion.StartCompletion.Interactions.Add(start);
            if (finish != null)
            {
                completion.FinishCompletion.Interactions.Add(finish);
            }
            foreach (var tp in task.Turnpoints)
            {
                // The prefilter uses a fixed ring of 1800 in DistanceOnSphere units here, rather
                // than the fix-interval margin that FindCompletionOfTask uses.
                var tpFixes = fixList.Where(fix => fix.Point.DistanceOnSphere(tp.Point) < 1800).OrderBy(fix => fix.Index);
                var tpInteractions = FindInteractionsOfWaypoint(tp, tpFixes);
                if (enlOutlanding == null)
                {
                    completion.TurnpointCompletions.Single(tcp => tcp.Point.Id == tp.Id).Interactions = tpInteractions;
                }
                else
                {
                    // Only crossings at or before the outlanding fix can count as rounded.
                    completion.TurnpointCompletions.Single(tcp => tcp.Point.Id == tp.Id).Interactions = tpInteractions.Where(i => i.Fix.Index <= enlOutlanding.Index).ToList();
                }
            }


            return completion;
        }

        /// <summary>
        /// Entry point that turns a parsed log into a TaskItResult. It evaluates every start and
        /// finish option through DoMagic, falls back to outlanding-only options when nothing
        /// scores, and maps the best-scoring EvaluationResult onto the output. A rewritten IGC is
        /// attached, along with the raw result as JSON.
        /// </summary>
        public async Task<TaskItResult> TaskIt(TaskItArguments args)
        {
            FlightTaskCompletion completionOfTask = FindCompletionOfTask(args.Igc.DeclaredTask, args.Igc.Fixes, args.Igc.Info.FixInterval);

            // Without a qualifying start crossing, no option can be built.
            if (!completionOfTask.StartCompletion.Interactions.Any())
            {
                throw new NoStartException();
            }

            // A task whose finish lies within ClosedTrackDistance of its start is marked Closed;
            // otherwise it is marked Open. The mark is written onto the declared task itself.
            if (args.Igc.DeclaredTask.Start.Point.Distance(args.Igc.DeclaredTask.Finish.Point) < CommonConstants.ClosedTrackDistance)
            {
                args.Igc.DeclaredTask.TrackType = IgcReadCore.Enums.ClosedOrOpenTrack.Closed;
            }
            else
            {
                args.Igc.DeclaredTask.TrackType = IgcReadCore.Enums.ClosedOrOpenTrack.Open;
            }

            // ENLLimit is a shared static read by FindInteractionsOfWaypoint, so it is set before
            // the DoMagic calls below and keeps its value afterwards. An engine flight needs an
            // ENL-capable logger.
            if (args.HasEngine)
            {
                if (!args.Igc.Info.ENLCapable)
                {
                    throw new NoENLException();
                }
                CommonConstants.ENLLimit = CommonConstants.ENLLimitOn;
            }
            else
            {
                CommonConstants.ENLLimit = CommonConstants.ENLLimitOff;
            }
            List<Option> allOptions = new List<Option>();
            foreach (WaypointInteraction start in completionOfTask.StartCompletion.Interactions)
            {
                // Only finishes more than 30 minutes after this start pair with it. A start with
                // no such finish adds no option here.
                IEnumerable<WaypointInteraction> possibleFinishes = completionOfTask.FinishCompletion.Interactions.Where(f => f.Fix.TimeUTC > (start.Fix.TimeUTC + TimeSpan.FromMinutes(30.0)));
                IEnumerable<IgcFix> modifiedList = args.Igc.Fixes.Where(fix => fix.Index >= start.Fix.Index);
                IgcFix outlandingFix = ENLOutlandingFinder.FindENLOutlandingFix(modifiedList);
                IgcFix lastGoodFix = null;
                if (outlandingFix != null)
                {
                    // The outlanding is represented by the fix just before the ENL fix. Single
                    // throws unless exactly one fix in range has that index.
                    lastGoodFix = modifiedList.Single(fix => fix.Index == outlandingFix.Index - 1);
                }
                foreach (var finish in possibleFinishes)
                {
                    Option option = new Option();
                    option.Start = start;
                    // If the engine noise began before this finish, the option is treated as an
                    // outlanding, with no finish.
                    if (lastGoodFix != null && lastGoodFix.Index < finish.Fix.Index)
                    {
                        option.ENLOutlanding = lastGoodFix;
                    }
                    else
                    {
                        option.Finish = finish;
                    }
                    allOptions.Add(option);
                }
            }
            List<EvaluationResult> results = new List<EvaluationResult>();
            logger.Info($"Kiértékeljük a célbaérös lehetöségeket ({allOptions.Count}db)", LogTarget.Connector);
            foreach (Option item in allOptions)
            {
                string debugText = $"Start: {item.Start.Fix.TimeUTC.TimeOfDay}Z ({item.Start.Fix.Index})";
                if (item.Finish?.Fix != null)
                {
                    debugText += $" Finish: {item.Finish.Fix.TimeUTC.TimeOfDay}Z ({item.Finish.Fix.Index})";
                }
                if (item.ENLOutlanding != null)
                {
                    debugText += $" ENLOutlanding: {item.ENLOutlanding.TimeUTC.TimeOfDay}Z ({item.ENLOutlanding.Index})";
                }
                logger.Info("Aktuális lehetöség kiértékelése: " + debugText, LogTarget.Connector);
                EvaluationArguments arg = new EvaluationArguments(args.Igc.Fixes, args.Igc.DeclaredTask, args.IsFreeDistanceAllowed, args.Handicap, item.ENLOutlanding, item.Start, item.Finish);
                EvaluationResult result = DoMagic(arg);
                results.Add(result);
            }
            List<Option> options = new List<Option>();
            // Outlanding options are tried when no finish option exists or every finish option
            // scored zero.
            if (!results.Any() || results.Select(r => r.ZALVEVIAScore).Max() == 0)
            {
                logger.Info($"Kiértékeljük a terepes lehetöségeket ({completionOfTask.StartCompletion.Interactions.Count}db)", LogTarget.Connector);
                foreach (WaypointInteraction start in completionOfTask.StartCompletion.Interactions)
                {
                    logger.Info($"Aktuális lehetöség kiértékelése: Start: {start.Fix.TimeUTC.TimeOfDay}Z ({start.Fix.Index})", LogTarget.Connector);
                    IEnumerable<IgcFix> modifiedList = args.Igc.Fixes.Where(fix => fix.Index >= start.Fix.Index);
                    IgcFix outlandingFix = ENLOutlandingFinder.FindENLOutlandingFix(modifiedList);
                    IgcFix lastGoodFix = null;
                    if (outlandingFix != null)
                    {
                        lastGoodFix = modifiedList.Single(fix => fix.Index == outlandingFix.Index - 1);
                    }

                    // Options already evaluated with the same start and outlanding are skipped.
                    // Two null outlandings compare equal through the ?. operators.
                    if (!allOptions.Any(o => o.Start.Fix.Index == start.Fix.Index && o.ENLOutlanding?.Index == lastGoodFix?.Index))
                    {
                        options.Add(new Option { Start = start, ENLOutlanding = lastGoodFix });
                    }

                }
                foreach (Option item in options)
                {
                    EvaluationArguments arg = new EvaluationArguments(args.Igc.Fixes, args.Igc.DeclaredTask, args.IsFreeDistanceAllowed, args.Handicap, item.ENLOutlanding, item.Start, item.Finish);
                    EvaluationResult result = DoMagic(arg);
                    results.Add(result);
                }
            }
            // A flight with no positive score is rejected instead of being reported.
            if (results.Select(r => r.ZALVEVIAScore).Max() == 0)
            {
                throw new ZeroScoreExteption();
            }
            // When scores tie, MaxBy returns the first result in list order, so finish options
            // precede the fallback outlanding options.
            EvaluationResult best = results.MaxBy(r => r.ZALVEVIAScore);
            // A finish time is reported only for speed flights, since distance flights carry no
            // finish crossing.
            TaskItResult taskItResult = new TaskItResult
            {
                AverageSpeed = best.Speed,
                DeltaH = best.DeltaH,
                Distance = best.TaskDistance,
                DistanceType = best.DistanceType.ToDistanceType(),
                FinishDateTime = best.SpeedOrDistance == SpeedOrDistanceFlight.Speed ? new DateTime?(best.Finish.ChosenInteraction.Fix.TimeUTC) : null,
                PathType = args.Igc.DeclaredTask.TrackType.ToPathType(),
                Penalties = new List<Penalty> { new Penalty
                {
                    // The AirSpace code carries the best result's sector penalty count as its
                    // multiplier.
                    PenaltyCode = IgcReadCore.Enums.PenaltyCode.AirSpace,
                    Multiplier = best.SectorPenaltyCount
                } },
                Score = best.ZALVEVIAScore,
                StartDateTime = best.Start.ChosenInteraction.Fix.TimeUTC,
                TaskDate = args.Igc.Info.DateOfFlight,
                StartIgcFixIndex = best.Start.ChosenInteraction.Fix.Index,
                FinishIgcFixIndex = best.Finish?.ChosenInteraction?.Fix?.Index
            };
            // The landing point is reported only for outlanding results, which set PhotoLanding.
            if (best.PhotoLanding != null)
            {
                taskItResult.PhotoLanding = new TurnPoint
                {
                    CompletionTime = best.PhotoLanding.TimeUTC,
                    Latitude = best.PhotoLanding.Point.Latitude,
                    Longitude = best.PhotoLanding.Point.Longitude
                };
            }

            taskItResult.TurnPoints = new List<TurnPoint>();
            // An unrounded turnpoint is still listed, with a null completion time.
            foreach (var tp in best.Turnpoints)
            {
                TurnPoint turnPoint = new TurnPoint
                {
                    CompletionTime = tp.ChosenInteraction?.Fix.TimeUTC,
                    Latitude = tp.Point.Point.Latitude,
                    Longitude = tp.Point.Point.Longitude
                };
                taskItResult.TurnPoints.Add(turnPoint);
            }

            IgcWriter igcWriter = new IgcWriter();
            // IgcWriter builds the task lines from the best result and the original log.
            List<string> outputRowsIGC = igcWriter.CreateLinesToBeAdded(best, args.Igc);
            taskItResult.TaskedIgc = outputRowsIGC.ToArray();
            // The whole best EvaluationResult is serialized with Newtonsoft.Json and stored
            // alongside the mapped fields.
            taskItResult.EvaluationResultRAW = JsonConvert.SerializeObject(best);
            return taskItResult;
        }
    }
}
