/*
 * Contract for connecting and disconnecting clients by token and id, sending a message to any
 * number of targets, and marking or deleting a user's messages in bulk.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Application.Command.Interfaces
{
    public interface IMessageService
    {
        Task Connect(string token, string id);
        Task Disconnect(string token, string id);
        Task<bool> SendMessage(ViewModels.Message message, params int[] targets);
        Task<IEnumerable<int>> MarkMessage(int userId, IEnumerable<int> messageId, bool flag);
        Task<IEnumerable<int>> DeleteMessage(int userId, IEnumerable<int> messageId);
    }
}
