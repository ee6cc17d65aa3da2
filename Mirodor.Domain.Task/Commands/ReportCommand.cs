/*
 * Holds a report request with a barcode, a destination and a list of material ids.
 */
using FluentValidation;
using Mirodor.Domain.Seedwork;

namespace Mirodor.Domain.Task.Commands
{
    public class ReportCommand : CommandValidator<ReportCommand>
    {
        public int Warehouse { get; set; }
        public string Barcode { get; set; }

        public object Destination { get; set; }
        public int? Priority { get; set; }
        public int Operator { get; set; }
        public bool Manual { get; set; }
        public string Tag { get; set; }
        public int? Previous { get; set; }
        public IEnumerable<int> Materials { get; set; }

        internal DateTime? Timestamp { get; set; }

        /// <summary>
        /// No rules are defined, so every instance passes validation.
        /// </summary>
        protected override void Validation() { }

        [Output]
        public int Id { get; private set; }
        public string Transaction { get; set; }
    }
}
