/*
 * Carries one blacklist entry: an address with a remark and an optional creation time.
 */
using System;

namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Blacklist
    {
        public int Id { get; set; }

        public string Address { get; set; }

        public string Remark { get; set; }

        public DateTime? CreateTime { get; set; }
    }
}
