/*
 * Contract for sending an untyped statistics payload asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Sockets
{
    public interface IOnlineSocket
    {
        Task Statistics(Object data);
    }
}
