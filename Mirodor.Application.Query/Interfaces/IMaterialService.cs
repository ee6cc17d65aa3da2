/*
 * Contract for material queries. It covers a Category tree and a flat Category sequence, and
 * single materials by id or by code with a bLike flag. It also pairs count and list methods for
 * materials and for Safety entries. Each list method takes its count method's filters plus sort,
 * offset and limit.
 */
using Mirodor.Application.Query.ViewModels;
using Mirodor.Infrastructure.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Interfaces
{
    public interface IMaterialService
    {
        Task<Tree<Category>> GetCategoryTree();

        Task<Material> GetMaterialItem(Int32 id);

        Task<Int32> GetMaterialCount(String code, String name, String group, Int32[] category);

        Task<IEnumerable<Material>> GetMaterialList(String code, String name, String group, Int32[] category, String sort, Int32? offset, Int32? limit);

        Task<Int32> GetSafetyCount(String code, String name, int? warehouse);

        Task<IEnumerable<Safety>> GetSafetyList(String code, String name, Int32? warehouse, String sort, Int32? offset, Int32? limit);

        Task<Material> GetMaterial(String Code, bool bLike);

        Task<IEnumerable<Category>> GetCategorys();

    }
}
