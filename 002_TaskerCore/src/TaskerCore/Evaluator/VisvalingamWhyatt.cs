/*
 * Thins a fix list with the Visvalingam–Whyatt method. Each interior fix gets the area of the
 * triangle it forms with its two neighbours, and the fix with the smallest area is removed
 * repeatedly until numberToKeep remain. Areas are stored per fix, so each removal only recomputes
 * the two neighbours. The first and last fixes are never removed, and progress is logged in 10%
 * steps.
 */
using IgcReadCore.Data;
using IgcReadCore.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using TaskerCore.Helpers;

namespace TaskerCore.Evaluator
{
    internal class VisvalingamWhyatt
    {
        private ICommonLogger logger;


        internal VisvalingamWhyatt(ICommonLogger _logger)
        {
            this.logger = _logger;
        }

        internal List<IgcFix> DoAlgorithm(List<IgcFix> origList, int numberToKeep)
        {
            IgcFix[] orig = origList.ToArray();
            // Keyed by IgcFix.Index rather than by array position, because positions shift on
            // every removal; Add throws if two fixes share an Index.
            Dictionary<int, double> areas = new Dictionary<int, double>();
            int n = orig.Length;
            int initialLength = origList.Count;

            for (int i = 1; i < n - 1; i++)
            {
                double area = this.ComputeArea(orig[i - 1], orig[i], orig[i + 1]);

                int origIndex = orig[i].Index;
                areas.Add(origIndex, area);
            }

            // Step size for the progress log. With 1000 fixes and numberToKeep 100, division is
            // 90, so each 10% message follows another 90 removals.
            var division = Math.Floor((double)(n - numberToKeep) / 10);
            int lastProgressIndicator = 0;
            Guid uniqueIdForProgress = Guid.NewGuid();
            logger.Info($"{lastProgressIndicator}% kész", uniqueIdForProgress);
            while (n > numberToKeep)
            {
                // True once the removed count reaches (step+1) times division. In the example this
                // happens at n=910, where 810 <= 1000-90-100.
                if (n - numberToKeep <= initialLength - ((lastProgressIndicator / 10) * division + division) - numberToKeep)
                {
                    lastProgressIndicator += 10;
                    lastProgressIndicator = Math.Min(lastProgressIndicator, 100);
                    logger.Info($"{lastProgressIndicator}% kész", uniqueIdForProgress);
                }
                
                // Linear scan over the interior fixes only; the strict < keeps the earliest fix
                // when areas tie.
                double smallestArea = areas[orig[1].Index];
                int smallestAreaIndex = 1;

                for (int i = 2; i < n - 1; i++)
                {
                    int origIndex = orig[i].Index;
                    double currentArea = areas[origIndex];

                    if (currentArea < smallestArea)
                    {
                        smallestAreaIndex = i;
                        smallestArea = currentArea;
                    }
                }

                // The left neighbour's triangle now reaches the fix after the removed one. This is
                // skipped when that neighbour is the first fix, which has no area.
                if (smallestAreaIndex > 1)
                {
                    double area = this.ComputeArea(orig[smallestAreaIndex - 2], orig[smallestAreaIndex - 1], orig[smallestAreaIndex + 1]);
                    areas[orig[smallestAreaIndex - 1].Index] = area;
                }

                // The same update for the right neighbour, unless it is the last fix.
                if (smallestAreaIndex < orig.Length - 2)
                {
                    double area = this.ComputeArea(orig[smallestAreaIndex - 1], orig[smallestAreaIndex + 1], orig[smallestAreaIndex + 2]);
                    areas[orig[smallestAreaIndex + 1].Index] = area;
                }

                orig = orig.RemoveAt(smallestAreaIndex);
                // Keeps n equal to orig.Length for the loop and scan bounds.
                n--;
            }
            logger.Info("100% kész", uniqueIdForProgress);
            return orig.ToList();
        }

        /// <summary>
        /// Heron's formula on the three pairwise distances. Collinear fixes give an area of zero,
        /// also where rounding makes the product slightly negative, so they are removed first.
        /// </summary>
        private double ComputeArea(IgcFix pointBefore, IgcFix point, IgcFix pointAfter)
        {
            double distBeforePoint = pointBefore.Point.Distance(point.Point);
            double distBeforeAfter = pointBefore.Point.Distance(pointAfter.Point);
            double distPointAfter = point.Point.Distance(pointAfter.Point);

            double semiPerim = (distBeforePoint + distBeforeAfter + distPointAfter) / 2;
            return Math.Sqrt(Math.Max(0, semiPerim * (semiPerim - distBeforePoint) * (semiPerim - distBeforeAfter) * (semiPerim - distPointAfter)));
        }
    }
}
