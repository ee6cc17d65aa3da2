using System.Threading.Tasks;

namespace Mirodor.Application.Command.Interfaces
{
    /// <summary>
    /// Login answers the user id; the other calls answer a flag. Each comes with a Failure.
    /// </summary>
    public interface IIdentityService
    {
        // 登录
        Task<(int id, ViewModels.Failure failure)> Login(ViewModels.User user);
        // 头像
        Task<(bool, ViewModels.Failure)> ModifyAvatar(ViewModels.User user);
        // 密码
        Task<(bool, ViewModels.Failure)> InitializePassword(ViewModels.Password password);
        Task<(bool, ViewModels.Failure)> ModifyPassword(ViewModels.Password password);
    }
}
