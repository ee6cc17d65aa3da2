/*
 * Applies a client sort string to an entity query. Each named view-model property is resolved back
 * to an entity property through the AutoMapper type maps whose source is TEntity. OrderBy is then
 * called with a boxed property lambda, once per item in string order. A name with no matching map
 * member and no entity property of the same name is skipped.
 */
using System.Linq.Expressions;
using System.Reflection;
using AutoMapper;
using AutoMapper.Internal;

namespace Mirodor.Infrastructure.Database
{
    /// <summary>
    /// 按视图模型属性排序
    /// </summary>
    public static class SchemaExtensions
    {
        /// <summary>
        /// 按视图模型 TView 的属性名排序，经 AutoMapper 映射 TEntity→TView 找到实体列。
        /// sort 为逗号分隔的属性名（不区分大小写），每项可带方向：name、name desc、-name；空则不排序，未知的名称忽略
        /// </summary>
        public static ISchema<TEntity> Sort<TEntity, TView>(this ISchema<TEntity> schema, string sort, IMapper mapper) =>
            Sort(schema, sort, mapper, typeof(TView));

        /// <summary>
        /// 按视图模型属性名排序，视图模型为 TEntity 映射到的类型
        /// </summary>
        public static ISchema<TEntity> Sort<TEntity>(this ISchema<TEntity> schema, string sort, IMapper mapper) =>
            Sort(schema, sort, mapper, null);

        private static ISchema<TEntity> Sort<TEntity>(ISchema<TEntity> schema, string sort, IMapper mapper, Type view)
        {
            if (string.IsNullOrWhiteSpace(sort)) return schema;
            // With view null, maps to every destination type are searched, and the first map with
            // a matching destination member decides the column.
            var maps = mapper.ConfigurationProvider.Internal().GetAllTypeMaps()
                .Where(m => m.SourceType == typeof(TEntity) && (view == null || m.DestinationType == view)).ToList();
            foreach (var item in sort.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var words = item.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var name = words[0];
                // Example: "name desc" and "-name" both give Desc, while "+name" and "name" give
                // Asc. A second word other than desc leaves the order at Asc.
                var order = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase) ? SortOrder.Desc : SortOrder.Asc;
                if (name.StartsWith('-')) order = SortOrder.Desc;
                name = name.TrimStart('-', '+');

                var property = Column(typeof(TEntity), maps, name);
                if (property == null) continue;
                var parameter = Expression.Parameter(typeof(TEntity), "r");
                // The conversion to object lets value-type properties such as int fit
                // Func<TEntity, object>.
                schema = schema.OrderBy(Expression.Lambda<Func<TEntity, object>>(Expression.Convert(Expression.Property(parameter, property), typeof(object)), parameter), order);
            }
            return schema;
        }

        /// <summary>
        /// 视图模型属性名对应的实体属性：映射的源成员，没有映射时取同名的实体属性
        /// </summary>
        private static PropertyInfo Column(Type entity, IEnumerable<TypeMap> maps, string name)
        {
            foreach (var map in maps)
            {
                // An ignored member is treated as unmapped, so the search moves on to the next map
                // and finally to the entity property of the same name.
                var member = map.PropertyMaps.FirstOrDefault(p => !p.Ignored && string.Equals(p.DestinationName, name, StringComparison.OrdinalIgnoreCase));
                if (member == null) continue;
                // Convert nodes are unwrapped, so a custom mapping such as s => (object)s.Price
                // still resolves to Price.
                var body = member.CustomMapExpression?.Body;
                while (body is UnaryExpression { NodeType: ExpressionType.Convert } convert) body = convert.Operand;
                // A direct member access on the lambda parameter names the source. Otherwise only
                // a single source member is accepted, and deeper chains give no source.
                var source = body is MemberExpression { Expression: ParameterExpression } access ? access.Member
                    : member.SourceMembers?.Length == 1 ? member.SourceMembers[0] : null;
                // The source member must be declared on the entity or one of its base types, and
                // it is then looked up on the entity by name.
                if (source != null && source.DeclaringType.IsAssignableFrom(entity)) return entity.GetProperty(source.Name);
            }
            return entity.GetProperties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
