/*
 * Result shape of the instruction list in WcsService, mapped from V_IO_CONTROL rows; begin and end
 * times are nullable, while function and status are plain integers.
 */
using System;

namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Instruction
    {
        public int Id { get; set; }

        public string Warehouse { get; set; }

        public string Direction { get; set; }

        public int Function { get; set; }

        public string Device { get; set; }

        public string Barcode { get; set; }

        public int Status { get; set; }

        public DateTime? BeginTime { get; set; }

        public DateTime? EndTime { get; set; }
    }
}
