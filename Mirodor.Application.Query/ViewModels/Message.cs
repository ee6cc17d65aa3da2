/*
 * Carries one message with subject, content and optional source; Flag and Time are nullable, so
 * unset values stay null.
 */
using System;

namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Message
    {
        public int Id { get; set; }

        public string Subject { get; set; }

        public string Content { get; set; }

        public int? Source { get; set; }

        /// <summary>
        /// 用户的标记
        /// </summary>
        public bool? Flag { get; set; }

        public DateTime? Time { get; set; }
    }
}
