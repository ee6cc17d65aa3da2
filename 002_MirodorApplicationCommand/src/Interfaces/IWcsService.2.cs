using System.Threading.Tasks;

namespace Mirodor.Application.Command.Interfaces
{
    /// <summary>
    /// Wcs 服务接口
    /// </summary>
    public interface IWcsService
    {
        Task AccessInputs();
        Task AccessOutputs();
        Task AccessStation();
    }
}
