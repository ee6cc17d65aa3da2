/*
 * Contract for one user's messages, every method keyed by userId. It offers a count and a paged
 * list over the same optional filters, and a single message by its id.
 */
using Mirodor.Application.Query.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Interfaces
{
    public interface IMessageService
    {
        Task<int> GetCount(int userId, string? subject, string? source, DateTime? start, DateTime? end, bool? flag);

        Task<IEnumerable<Message>> GetList(int userId, string? subject, string? source, DateTime? start, DateTime? end, bool? flag, int? offset, int? limit);

        Task<Message> GetItem(int userId, int messageId);
    }

}
