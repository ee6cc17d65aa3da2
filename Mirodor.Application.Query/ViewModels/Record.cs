/*
 * Carries one transaction record: what moved (barcode, material, batch, quantity), from where to
 * where (start and end area, original and destination), when, and the related bill and order text.
 * Quantity and both areas are plain value types, while Category and the times are nullable.
 */
using System;

namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Record
    {
        public int Id { get; set; }

        /// <summary>
        /// 事务类型
        /// </summary>
        public string Transaction { get; set; }

        public string Barcode { get; set; }

        public int? Category { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Batch { get; set; }

        public decimal Quantity { get; set; }

        public int StartArea { get; set; }

        public int EndArea { get; set; }

        public string Original { get; set; }

        public string Destination { get; set; }

        public DateTime? BeginTime { get; set; }

        public DateTime? EndTime { get; set; }

        public string Bill { get; set; }

        public string SlTarget { get; set; }

        public string OrderInfo { get; set; }
    }
}
