/*
 * Contract for create, modify and delete operations on materials, categories and safety-stock
 * entries. Creates return the new id with a Failure, and modifies return a success flag with a
 * Failure. Deletes take a batch of ids and return a collection of ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Application.Command.Interfaces
{
    public interface IMaterialService
    {
        // 物料
        Task<(int id, ViewModels.Failure failure)> CreateMaterial(ViewModels.Material material);
        Task<(bool, ViewModels.Failure)> ModifyMaterial(ViewModels.Material material);
        Task<IEnumerable<int>> DeleteMaterial(IEnumerable<int> id);

        // 品类
        Task<(int id, ViewModels.Failure failure)> CreateCategory(ViewModels.Category category);
        Task<(bool, ViewModels.Failure)> ModifyCategory(ViewModels.Category category);
        Task<IEnumerable<int>> DeleteCategory(IEnumerable<int> id);

        // 安全库存
        Task<(int id, ViewModels.Failure failure)> CreateSafety(ViewModels.Safety safety);
        Task<(bool, ViewModels.Failure)> ModifySafety(ViewModels.Safety safety);
        Task<IEnumerable<int>> DeleteSafety(IEnumerable<int> id);
    }
}
