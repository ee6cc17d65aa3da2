/*
 * One shape shared by the infeed, outfeed, transfer, bypass, apply-out, pallet-out and
 * set-priority commands. Each command reads only the members it declares. Nullable members can be
 * left unset.
 */
using System.Collections.Generic;

namespace Mirodor.Application.Command.ViewModels
{
    public sealed class Task
    {
        public int Warehouse { get; set; }

        public string Barcode { get; set; }

        public int? Spec { get; set; }

        /// <summary>
        /// Original and Destination are typed as object, so they can hold a number, a string or a
        /// structured value.
        /// </summary>
        public object Original { get; set; }

        public object Destination { get; set; }

        public int? Priority { get; set; }

        public int Operator { get; set; }

        public bool Manual { get; set; }

        public string Tag { get; set; }

        /// <summary>
        /// Previous, Materials and Batchs are optional extras for commands that declare them.
        /// </summary>
        public int? Previous { get; set; }
        public IEnumerable<int> Materials { get; set; }
        public IEnumerable<string> Batchs { get; set; }

        public string Transaction { get; set; }

        public int Id { get; set; }

        public string Qc { get; set; }

        public bool enable { get; set; }
        public string IsLocal { get; set; }

        public string Remark { get; set; }
        public string RequestNo { get; set; }
    }
}
