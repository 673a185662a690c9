/*
 * Mutable record of an evaluated flight: its tasked IGC lines, turnpoints, penalties, score,
 * distance, speed, times and classification. It also keeps the raw evaluation text. The finish
 * time, finish fix index and height difference are nullable, so a result can carry none of them.
 */
using System;
using System.Collections.Generic;
using IgcReadCore.Data;
using TaskerCore.Enumerations.Results;

namespace TaskerCore.Models
{
    public class TaskItResult
    {
        public string[] TaskedIgc { get; set; }
        public ICollection<TurnPoint> TurnPoints { get; set; }
        public ICollection<Penalty> Penalties { get; set; }
        public int Score { get; set; }
        public double Distance { get; set; }
        public double AverageSpeed { get; set; }
        public int? DeltaH { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime? FinishDateTime { get; set; }
        public DateTime TaskDate { get; set; }
        public DistanceType DistanceType { get; set; }
        public PathType PathType { get; set; }
        public string EvaluationResultRAW { get; set; }

        /// <summary>
        /// Start and finish are also kept as fix indexes, which tie them to positions in the IGC
        /// data.
        /// </summary>
        public int StartIgcFixIndex { get; set; }
        public int? FinishIgcFixIndex { get; set; }
        public TurnPoint PhotoLanding { get; set; }
    }
}
