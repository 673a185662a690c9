/*
 * Decides how far a flight got along a task by matching the interactions recorded at the start,
 * the turnpoints and the finish. The constructor numbers the waypoints start 0, turnpoints 1..n
 * and finish n+1. The `Interactions` lists must be filled before `ComputeCompletion` runs. That
 * method merges the interactions in fix order and tries each start interaction in turn. It follows
 * the task order until an ENL outlanding, then sets `ChosenInteraction` on each waypoint plus
 * `Result` and `VirtualOutlanding`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IgcReadCore.Data;
using IgcReadCore.Enums;
using TaskerCore.Enumerations;
using TaskerCore.Evaluator;
using TaskerCore.Helpers;

namespace TaskerCore.Models
{
    public class FlightTaskCompletion
    {
        public IgcTask FlightTask { get; set; }
        public WaypointCompletion StartCompletion { get; set; }
        public List<WaypointCompletion> TurnpointCompletions { get; set; }
        public WaypointCompletion FinishCompletion { get; set; }
        public FlightTaskCompletionOption Result { get; private set; }
        public IgcFix VirtualOutlanding { get; private set; }

        /// <summary>
        /// With two turnpoints the orders become start 0, turnpoints 1 and 2, finish 3.
        /// </summary>
        public FlightTaskCompletion(IgcTask from)
        {
            FlightTask = from;
            var currentOrderNumber = 0;
            StartCompletion = new WaypointCompletion(from.Start, currentOrderNumber);
            
            TurnpointCompletions = new List<WaypointCompletion>();
            currentOrderNumber++;
            foreach (var tp in from.Turnpoints)
            {
                TurnpointCompletions.Add(new WaypointCompletion(tp, currentOrderNumber));
                currentOrderNumber++;
            }
            
            FinishCompletion = new WaypointCompletion(from.Finish, currentOrderNumber);


        }

        /// <summary>
        /// `handicap` scales the minimum start-finish distance for a turnpoint-less task: 1.0 gives
        /// 100000, null gives 50000, in the units of `Distance`.
        /// </summary>
        public void ComputeCompletion(List<IgcFix> fixes, double? handicap = null)
        {
            // Without any start interaction nothing else is chosen and only `Result` is set.
            if (!StartCompletion.Interactions.Any())
            {
                Result = FlightTaskCompletionOption.NoStart;
                return;
            }
            
            // Re-stamps each interaction with its owner's order, because once merged into one list
            // this number is the only link back to its waypoint.
            StartCompletion.Interactions.ForEach(i => i.OrderInTask = 0);
            var initialOrder = 1;
            foreach (var tcmp in TurnpointCompletions)
            {
                tcmp.Interactions.ForEach(i => i.OrderInTask = initialOrder);
                initialOrder++;
            }
            FinishCompletion.Interactions.ForEach(i => i.OrderInTask = initialOrder);
            var interactionList = new List<WaypointInteraction>();
            foreach (var i in  StartCompletion.Interactions)
            {
                interactionList.Add(i);
            }
            foreach (var tc in TurnpointCompletions)
            {
                foreach (var i in tc.Interactions)
                {
                    interactionList.Add(i);
                }
            }
            foreach (var i in FinishCompletion.Interactions)
            {
                interactionList.Add(i);
            }
            if (!FinishCompletion.Interactions.Any())
            {
                // When the finish was never touched, a sentinel at index `Int32.MaxValue - 1`
                // extends the scan so the fixes after the last real interaction are still checked
                // for outlanding; its order -10 can never equal `correctCompletionOrder + 1`,
                // which is at least 0.
                interactionList.Add(new WaypointInteraction(new IgcFix() {Index = Int32.MaxValue-1 }, InteractionDirection.Enter){ OrderInTask = -10});
            }
            interactionList = interactionList.OrderBy(i => i.Fix.Index).ToList();
            var minFreeDistance = handicap.HasValue ? handicap * 100 * 1000 : 50000;
            if (!TurnpointCompletions.Any() && StartCompletion.Point.Point.Distance(FinishCompletion.Point.Point) < minFreeDistance)
            {
                Result = FlightTaskCompletionOption.NoTask;
                // `Last()` is safe to call because the start list was checked as non-empty above;
                // the chosen finish may be null if no finish interaction follows it.
                StartCompletion.ChosenInteraction = StartCompletion.Interactions.Last();
                FinishCompletion.ChosenInteraction =
                    FinishCompletion.Interactions.FirstOrDefault(f => f.Fix.Index > StartCompletion.ChosenInteraction.Fix.Index && f.OrderInTask == FinishCompletion.OrderInTask);

                return;
            }

            var guesses = new List<Guess>();
            // One guess is built per start interaction, from its position in the sorted list.
            foreach (var startIndex in interactionList.Where(i => i.OrderInTask == 0).Select(st => interactionList.IndexOf(st)).ToList())
            {
                var candidates = new List<WaypointInteraction>();
                int correctCompletionOrder = -1;

                var previousInteraction = interactionList.ElementAt(startIndex);
                IgcFix outlandingFix = null;
                // The first pass has `previousInteraction` equal to the start itself, so it checks
                // a single fix and then accepts the start, moving the order from -1 to 0.
                for (int i = startIndex; i < interactionList.Count; i++)
                {
                    var currentInteraction = interactionList.ElementAt(i);
                    var oldFixes = fixes.Where(fix => fix.Index >= previousInteraction.Fix.Index && fix.Index <= currentInteraction.Fix.Index);

                    // Each gap between consecutive interactions is searched for an ENL outlanding,
                    // which ends this guess.
                    var outlanding = ENLOutlandingFinder.FindENLOutlandingFix(oldFixes);

                    if (outlanding != null)
                    {
                        // Keeps the order at least 0 when the outlanding is met before the start
                        // itself was accepted.
                        correctCompletionOrder = Math.Max(0, correctCompletionOrder);
                        // The fix just before the outlanding fix is kept; `Single` throws unless
                        // exactly one fix has that index.
                        outlandingFix = fixes.Single(fix => fix.Index == outlanding.Index - 1);
                        break;
                    }
                    // Only the next order in sequence is accepted, so out-of-order hits are
                    // skipped: orders 0,2,1,0,2,3 yield 0,1,2,3.
                    if (currentInteraction.OrderInTask == correctCompletionOrder + 1)
                    {
                        candidates.Add(currentInteraction);
                        correctCompletionOrder += 1;
                    }
                    previousInteraction = currentInteraction;
                }
                guesses.Add(new Guess(correctCompletionOrder, candidates, outlandingFix));
            }
            var maxAchievedOrder = guesses.Max(g => g.Order);
            var possibleResults = guesses.Where(g => g.Order == maxAchievedOrder);
            // Several guesses reached the finish, so the fastest start-to-finish one wins; strict
            // `<` keeps the earliest of equal times.
            if (possibleResults.Count() > 1 && maxAchievedOrder == FinishCompletion.OrderInTask)
            {
                var shortestTime = TimeSpan.FromHours(15);
                var bestCompletion = new List<WaypointInteraction>();
                foreach (var guess in possibleResults)
                {
                    var guessStart = guess.Interactions.Single(i => i.OrderInTask == 0).Fix.TimeUTC;
                    var guessFinish = guess.Interactions.Single(i => i.OrderInTask == FinishCompletion.OrderInTask).Fix.TimeUTC;
                    var timeTaken = guessFinish - guessStart;
                    if (timeTaken < shortestTime)
                    {
                        shortestTime = timeTaken;
                        bestCompletion = guess.Interactions;
                    }
                }
                StartCompletion.ChosenInteraction = bestCompletion.Single(i => i.OrderInTask == 0);
                FinishCompletion.ChosenInteraction = bestCompletion.Single(i => i.OrderInTask == FinishCompletion.OrderInTask);
                TurnpointCompletions.ForEach(tcmp => tcmp.ChosenInteraction = bestCompletion.Single(i => i.OrderInTask == tcmp.OrderInTask));
                Result = FlightTaskCompletionOption.TaskedDistanceCompleted;
                return;
            }
            if (maxAchievedOrder == FinishCompletion.OrderInTask)
            {
                var completion = possibleResults.First().Interactions;
                StartCompletion.ChosenInteraction = completion.Single(i => i.OrderInTask == 0);
                FinishCompletion.ChosenInteraction = completion.Single(i => i.OrderInTask == FinishCompletion.OrderInTask);
                TurnpointCompletions.ForEach(tcmp => tcmp.ChosenInteraction = completion.Single(i => i.OrderInTask == tcmp.OrderInTask));
                Result = FlightTaskCompletionOption.TaskedDistanceCompleted;
                return;
            }
            // For a partial flight, the latest guess without an ENL outlanding is preferred;
            // turnpoints it did not reach get null.
            var bestGuessCandidate = possibleResults.LastOrDefault(g => g.VirtualOutlanding == null);
            if (bestGuessCandidate != null)
            {
                var completion = bestGuessCandidate.Interactions;
                StartCompletion.ChosenInteraction = completion.Single(i => i.OrderInTask == 0);
                TurnpointCompletions.ForEach(tcmp => tcmp.ChosenInteraction = completion.SingleOrDefault(i => i.OrderInTask == tcmp.OrderInTask));
                if (FinishCompletion.Interactions.Any())
                {
                    // The finish is chosen independently as the first finish interaction after the
                    // chosen start.
                    FinishCompletion.ChosenInteraction =
                        FinishCompletion.Interactions.OrderBy(fix => fix.Fix.Index).FirstOrDefault(fix => fix.Fix.Index > StartCompletion.ChosenInteraction.Fix.Index);
                }
            }
            else
            {
                // Every best guess ended in an outlanding, so interactions after the outlanding
                // fix are discarded and no finish is chosen.
                bestGuessCandidate = possibleResults.Last();
                var completion = bestGuessCandidate.Interactions;
                StartCompletion.ChosenInteraction = completion.Single(i => i.OrderInTask == 0);
                TurnpointCompletions.ForEach(tcmp => tcmp.Interactions = tcmp.Interactions.Where(i => i.Fix.Index <= bestGuessCandidate.VirtualOutlanding.Index).ToList());
                FinishCompletion.Interactions = FinishCompletion.Interactions.Where(i => i.Fix.Index <= bestGuessCandidate.VirtualOutlanding.Index).ToList();
                TurnpointCompletions.ForEach(tcmp => tcmp.ChosenInteraction = completion.SingleOrDefault(i => i.OrderInTask == tcmp.OrderInTask));
                VirtualOutlanding = bestGuessCandidate.VirtualOutlanding;
            }
            Result = FlightTaskCompletionOption.FreeDistanceFlown;
        }

    
        /// <summary>
        /// `Order` is the highest task order reached in sequence, `Interactions` the accepted
        /// interactions in that order, and `VirtualOutlanding` the fix before an ENL outlanding, if
        /// any.
        /// </summary>
        public class Guess
        {
            public int Order { get; set; }
            public List<WaypointInteraction> Interactions { get; set; }

            public IgcFix VirtualOutlanding { get; set; }

            public Guess(int order, List<WaypointInteraction> interactions, IgcFix enlOutlanding = null)
            {
                Order = order;
                Interactions = interactions;
                VirtualOutlanding = enlOutlanding;
            }
        }
    }
}
