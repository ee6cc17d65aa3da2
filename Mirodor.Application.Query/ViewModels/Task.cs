/*
 * Carries one task: type and state, barcode, start and end areas with original and destination,
 * quality state, priority, begin time, request number and remark.
 */
using System;

namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Task
    {
        public int Id { get; set; }

        public string Type { get; set; }

        public string State { get; set; }

        public string Barcode { get; set; }

        public int StartArea { get; set; }

        public int EndArea { get; set; }

        public string Original { get; set; }

        public string Destination { get; set; }

        public string QualityState { get; set; }

        /// <summary>
        /// Priority is nullable, so a task without one keeps null rather than zero.
        /// </summary>
        public int? Priority { get; set; }

        public DateTime? BeginTime { get; set; }

        public string RequestNo { get; set; }

        public string Remark { get; set; }
    }
}
