using System.Threading.Tasks;

namespace Mirodor.Application.Command.Interfaces
{
    /// <summary>
    /// Roles, users and dictionary items share one shape: Create returns an id and Modify a flag,
    /// each with a Failure.
    /// </summary>
    public interface IBasicService
    {
        // 角色
        Task<(int id, ViewModels.Failure failure)> CreateRole(ViewModels.Role role);
        Task<(bool, ViewModels.Failure)> ModifyRole(ViewModels.Role role);

        // 用户
        Task<(int id, ViewModels.Failure failure)> CreateUser(ViewModels.User user);
        Task<(bool, ViewModels.Failure)> ModifyUser(ViewModels.User user);

        // 字典
        Task<(int id, ViewModels.Failure failure)> CreateItem(ViewModels.Item item);
        Task<(bool, ViewModels.Failure)> ModifyItem(ViewModels.Item item);
    }
}
