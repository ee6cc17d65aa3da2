/*
 * Answers read-only queries about materials: the category list and tree, a single material's
 * details, filtered and paged material and safety-stock lists with matching counts, and lookup by
 * material code. Each count method and its list method build their filters through the same
 * private schema helper, so a count covers exactly the rows its list pages through. Query results
 * come back as database entities and are mapped through AutoMapper into the view models the
 * interface returns.
 */
using AutoMapper;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Application.Query.ViewModels;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Mirodor.Infrastructure.Utilities;

namespace Mirodor.Application.Query.Implements
{
    public sealed class MaterialService: IMaterialService
    {
        /// <summary>
        /// Mapper
        /// </summary>
        private readonly IMapper _mapper;

        /// <summary>
        /// 数据库
        /// </summary>
        private readonly IDefaultDb _database;

        /// <summary>
        /// 构造
        /// </summary>
        public MaterialService(IMapper mapper, IDefaultDb database)
        {
            _mapper = mapper;
            _database = database;
        }

        /// <summary>
        /// 取得物料类目树
        /// </summary>
        public async Task<Tree<Category>> GetCategoryTree()
        {
            // Only classes whose CLASS_FLAG is true are included, whereas GetCategorys returns
            // every class with no flag filter.
            var classes = await _database.From<T_GOODS_CLASS>()
                                         .Where(c => c.CLASS_FLAG == true)
                                         .Select();
            var categorys = _mapper.Map<IEnumerable<Category>>(classes);

            // The tree is assembled from the flat list by linking each Category's Id to other
            // items' Parent, using the property names as keys.
            return new Tree<Category>(categorys, nameof(Category.Id), nameof(Category.Parent));
        }

        /// <summary>
        /// 取得物料类目
        /// </summary>
        public async Task<IEnumerable<Category>> GetCategorys()
        {
            var classes = await _database.From<T_GOODS_CLASS>().Select();

            return _mapper.Map<IEnumerable<Category>>(classes);
        }

        /// <summary>
        /// 物料详情
        /// </summary>
        public async Task<Material> GetMaterialItem(int id)
        {
            // Both the id and an active GOODS_FLAG must match, so an inactive material is not
            // returned by this lookup.
            var entity = await _database.From<T_GOODS_MAIN>()
                                        .Where(g => g.GOODS_ID == id && g.GOODS_FLAG == true)
                                        .Single();

            return _mapper.Map<Material>(entity);
        }

        /// <summary>
        /// 物料数量
        /// </summary>
        public async Task<int> GetMaterialCount(string? code, string? name, string? group, int[]? category)
        {
            // Running an aggregate over the same filtered schema as GetMaterialList keeps the
            // total consistent with the pages that list returns.
            var result = await GetMaterialSchema(code, name, group, category).Single(g => new { Count = Mirodor.Infrastructure.Database.Function.Count(g.GOODS_ID) });

            return result.Count;
        }

        /// <summary>
        /// 物料列表
        /// </summary>
        public async Task<IEnumerable<Material>> GetMaterialList(string? code, string? name, string? group, int[]? category, string? sort, int? offset, int? limit)
        {
            // The caller's sort is applied first and GOODS_ID ordering is added after it, giving
            // rows with equal sort keys a fixed order before Page applies offset and limit.
            var entities = await GetMaterialSchema(code, name, group, category).Sort(sort, _mapper).OrderBy(r => r.GOODS_ID).Page(offset, limit).Select();

            return _mapper.Map<IEnumerable<Material>>(entities);
        }

        /// <summary>
        /// 物料Schema
        /// </summary>
        private ISchema<T_GOODS_MAIN> GetMaterialSchema(string? code, string? name, string? group, int[]? category)
        {
            // Every material query starts from active rows only, and each optional filter is
            // chained onto the schema returned by the previous Where.
            var schema = _database.From<T_GOODS_MAIN>().Where(g => g.GOODS_FLAG == true);

            // A null argument skips its filter entirely; a non-null argument, even an empty
            // string, adds a substring match on the code.
            if (code is not null) schema = schema.Where(g => g.GOODS_CODE.Contains(code));
            if (name is not null) schema = schema.Where(g => g.GOODS_NAME.Contains(name));
            if (group is not null) schema = schema.Where(g => g.TYPE_ID == group);
            // Keeps materials whose CLASS_ID appears in the given category ids; the null-forgiving
            // operator assumes that column holds a value.
            if (category is not null) schema = schema.Where(g => category.Contains(g.CLASS_ID!.Value));

            return schema;
        }
        /// <summary>
        /// 安全库存数量
        /// </summary>
        public async Task<int> GetSafetyCount(string? code, string? name, int? warehouse)
        {
            // The count reuses GetSafetySchema with the same arguments, so it agrees with the rows
            // GetSafetyList pages through.
            var result = await GetSafetySchema(code, name, warehouse).Single(s => new { Count = Mirodor.Infrastructure.Database.Function.Count(s.SAFETY_ID) });

            return result.Count;
        }

        /// <summary>
        /// 安全库存列表
        /// </summary>
        public async Task<IEnumerable<Safety>> GetSafetyList(string? code, string? name, int? warehouse, string? sort, int? offset, int? limit)
        {
            var entities = await GetSafetySchema(code, name, warehouse).Sort(sort, _mapper).Page(offset, limit).Select();

            return _mapper.Map<IEnumerable<Safety>>(entities);
        }

        /// <summary>
        ///  安全库存Schema
        /// </summary>
        private ISchema<V_GOODS_SAFETY> GetSafetySchema(string? code, string? name, int? warehouse)
        {
            var schema = _database.From<V_GOODS_SAFETY>().Where(s => s.GOODS_FLAG == true);

            if (code is not null) schema = schema.Where(s => s.GOODS_CODE.Contains(code));
            if (name is not null) schema = schema.Where(s => s.GOODS_NAME.Contains(name));
            if (warehouse is not null)
            {
                // Builds a subquery of SAFETY_IDs listed for the given warehouse; for example,
                // warehouse 3 yields only the ids linked to warehouse 3.
                var query = _database.From<T_GOODS_SAFETY_LIST>().Where(s => s.WAREHOUSE_ID == warehouse.Value).Query(s => s.SAFETY_ID);

                // Keeps only safety rows whose SAFETY_ID appears in that warehouse subquery.
                schema = schema.Where(s => query.Contains(s.SAFETY_ID));
            }

            return schema;
        }

        /// <summary>
        /// 取得物料详情
        /// </summary>
        public async Task<Material?> GetMaterial(string code, bool bLike = false)
        {
            var schema = _database.From<T_GOODS_MAIN>();

            // When bLike is true the code is matched as a prefix; otherwise it must match exactly.
            if (bLike)
            {
                schema.Where(r => r.GOODS_CODE.StartsWith(code));
            }
            else
            {
                schema.Where(r => r.GOODS_CODE == code);
            }

            var material = await schema.Single();

            return _mapper.Map<Material?>(material);
        }
    }
}
