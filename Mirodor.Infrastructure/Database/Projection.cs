/*
 * Turns a LambdaExpression selector into SELECT columns and a factory for result objects. The
 * constructor reads the selector's body, translates each member's expression through
 * SqlTranslator, and records it in Columns with its member name as alias. _create is built to take
 * the row's values in that same Columns order. Sql renders the column list, and Create turns one
 * row's values into TResult. Column lets ISelect ordering and grouping refer back to a projected
 * member's SQL.
 */
using System.Linq.Expressions;
using System.Reflection;
using Mirodor.Infrastructure.Database.Extensions;

namespace Mirodor.Infrastructure.Database
{
    /// <summary>
    /// 投影：每个成员一列（成员名为列别名），结果经构造函数或属性赋值生成
    /// </summary>
    internal sealed class Projection<TResult>
    {
        private readonly Func<object[], TResult> _create;

        public List<(string Name, string Sql)> Columns { get; } = new();

        public Projection(LambdaExpression selector, SqlTranslator translator)
        {
            switch (selector.Body)
            {
                case NewExpression n:
                    // Anonymous types carry Members, so x => new { x.ID, Name = x.METHOD } gives
                    // columns ID and Name. A constructor call without member info gets c0, c1 and
                    // so on instead.
                    var names = n.Members?.Select(m => m.Name).ToList() ?? n.Arguments.Select((_, i) => $"c{i}").ToList();
                    for (var i = 0; i < n.Arguments.Count; i++) Columns.Add((names[i], translator.Translate(n.Arguments[i])));
                    var types = n.Constructor.GetParameters().Select(p => p.ParameterType).ToArray();
                    // Values are passed to the constructor positionally, each converted to its
                    // parameter's type, so values must follow the argument order.
                    _create = values => (TResult)n.Constructor.Invoke(values.Select((v, i) => v.ConvertTo(types[i])).ToArray());
                    break;
                // This case covers only object initializers on a parameterless constructor; an
                // initializer on a constructor with arguments falls through to the default case.
                case MemberInitExpression init when init.NewExpression.Arguments.Count == 0:
                    // Cast<MemberAssignment> throws InvalidCastException for nested member or list
                    // bindings. The member order taken here matches the column order added on the
                    // next line.
                    var members = init.Bindings.Cast<MemberAssignment>().Select(b => b.Member).ToList();
                    foreach (var binding in init.Bindings.Cast<MemberAssignment>()) Columns.Add((binding.Member.Name, translator.Translate(binding.Expression)));
                    _create = values =>
                    {
                        var result = (TResult)init.NewExpression.Constructor.Invoke(null);
                        for (var i = 0; i < members.Count; i++)
                        {
                            if (members[i] is PropertyInfo property) property.SetValue(result, values[i].ConvertTo(property.PropertyType));
                            else if (members[i] is FieldInfo field) field.SetValue(result, values[i].ConvertTo(field.FieldType));
                        }
                        return result;
                    };
                    break;
                default:
                    // Any other body, such as x => x.ID, becomes a single column aliased c0, and
                    // its only value is converted to TResult.
                    Columns.Add(("c0", translator.Translate(selector.Body)));
                    _create = values => (TResult)values[0].ConvertTo(typeof(TResult));
                    break;
            }
        }

        /// <summary>
        /// Renders each column as SQL AS quoted-alias, joined by commas, in Columns order.
        /// </summary>
        public string Sql => string.Join(", ", Columns.Select(c => $"{c.Sql} AS {SqlTranslator.Quote(c.Name)}"));

        /// <summary>
        /// 投影成员名到其 SQL（用于按投影成员排序、分组）
        /// </summary>
        public string Column(string name) => Columns.First(c => c.Name == name).Sql;

        /// <summary>
        /// values must be in Columns order, one per column.
        /// </summary>
        public TResult Create(object[] values) => _create(values);
    }
}
