/*
 * Contract for managing order types, flows and orders, grouped in matching create, modify and
 * delete regions. Creates return an int with a Failure, and modifies and deletes return a bool
 * with a Failure. DeleteOrder alone returns nothing and takes an extra state flag.
 */
using System.Threading.Tasks;

namespace Mirodor.Application.Command.Interfaces
{
    public interface IOrderService
    {
        #region Type
        Task<(int, ViewModels.Failure)> CreateType(ViewModels.Ordtyp type);
        Task<(bool, ViewModels.Failure)> ModifyType(ViewModels.Ordtyp type);
        Task<(bool, ViewModels.Failure)> DeleteType(int id);
        #endregion

        #region Flow
        Task<(int, ViewModels.Failure)> CreateFlow(ViewModels.Flow flow);
        Task<(bool, ViewModels.Failure)> ModifyFlow(ViewModels.Flow flow);
        Task<(bool, ViewModels.Failure)> DeleteFlow(int id);
        #endregion

        #region Order
        Task<(int, ViewModels.Failure)> CreateOrder(ViewModels.Order order);
        Task<(bool, ViewModels.Failure)> ModifyOrder(ViewModels.Order order);
        Task DeleteOrder(int id, bool state);
        #endregion
    }
}
