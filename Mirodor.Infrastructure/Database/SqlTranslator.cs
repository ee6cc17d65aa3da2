/*
 * Translates LINQ expression trees into MariaDB SQL fragments. Each lambda parameter maps to a
 * column-name function, so member accesses on it become quoted columns. Any subtree that touches
 * neither those parameters nor a SQL helper type is evaluated in process and sent as a numbered
 * parameter, added to the caller's dictionary. Translate dispatches on node type, while Equality,
 * Call and In handle null tests, boolean comparisons, LIKE, IN and helper functions.
 * ServerPartFinder decides which parts stay on the server, and unsupported nodes throw
 * NotSupportedException.
 */
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;

namespace Mirodor.Infrastructure.Database
{
    /// <summary>
    /// 把查询表达式翻译为 MariaDB SQL；不依赖 lambda 参数的部分在客户端求值，作为 SQL 参数
    /// </summary>
    internal sealed class SqlTranslator
    {
        private static long _sequence;

        /// <summary>
        /// Owned by the caller. Every Parameter call writes into it, so several translators working
        /// on one query fill the same dictionary.
        /// </summary>
        private readonly IDictionary<string, object> _parameters;
        private readonly Dictionary<ParameterExpression, Func<string, string>> _columns = new();

        /// <param name="parameters">SQL 参数，翻译时加入</param>
        /// <param name="lambda">查询表达式</param>
        /// <param name="columns">每个 lambda 参数的成员名到 SQL 的映射</param>
        public SqlTranslator(IDictionary<string, object> parameters, LambdaExpression lambda, params Func<string, string>[] columns)
        {
            _parameters = parameters;
            // Parameters are matched to columns by position. columns must have at least as many
            // entries as the lambda has parameters, or the indexing throws.
            for (var i = 0; i < lambda.Parameters.Count; i++)
            {
                _columns[lambda.Parameters[i]] = columns[i];
            }
        }

        /// <summary>
        /// 表（或别名）的列
        /// </summary>
        public static Func<string, string> Table(string alias) => name => alias == null ? Quote(name) : $"{alias}.{Quote(name)}";

        /// <summary>
        /// Backticks inside the name are doubled, so a`b becomes `a``b`.
        /// </summary>
        public static string Quote(string name) => $"`{name.Replace("`", "``")}`";

        /// <summary>
        /// 加入一个 SQL 参数，返回参数名
        /// </summary>
        public string Parameter(object value)
        {
            var name = ParameterName();
            _parameters[name] = value;
            return name;
        }

        /// <summary>
        /// 新的参数名，全局唯一，子查询的参数并入外层查询时不会重名
        /// </summary>
        public static string ParameterName() => $"@p{Interlocked.Increment(ref _sequence)}";

        /// <summary>
        /// 键表达式：new { a, b } 为多列，其他为一列
        /// </summary>
        public IEnumerable<string> Keys(Expression body) =>
            body is NewExpression n && n.Members != null ? n.Arguments.Select(Translate).ToList() : new List<string> { Translate(body) };

        /// <summary>
        /// Client-side subtrees are checked first, so x.Age &gt; limit + 1 sends limit + 1 as a
        /// single parameter instead of translating the Add.
        /// </summary>
        public string Translate(Expression e)
        {
            if (IsClientValue(e)) return Parameter(Evaluate(e));
            switch (e.NodeType)
            {
                case ExpressionType.Convert:
                case ExpressionType.ConvertChecked:
                case ExpressionType.TypeAs:
                case ExpressionType.Quote:
                    // Casts and quotes have no SQL form here, so only the operand is translated.
                    return Translate(((UnaryExpression)e).Operand);
                case ExpressionType.Not:
                    var operand = ((UnaryExpression)e).Operand;
                    // Boolean operands get logical NOT, and integer operands get bitwise ~.
                    return operand.Type == typeof(bool) || operand.Type == typeof(bool?) ? $"(NOT {Translate(operand)})" : $"(~{Translate(operand)})";
                case ExpressionType.Negate:
                case ExpressionType.NegateChecked:
                    return $"(-{Translate(((UnaryExpression)e).Operand)})";
                case ExpressionType.MemberAccess:
                    return Member((MemberExpression)e);
                case ExpressionType.AndAlso:
                    return Binary((BinaryExpression)e, "AND");
                case ExpressionType.OrElse:
                    return Binary((BinaryExpression)e, "OR");
                case ExpressionType.Equal:
                    return Equality((BinaryExpression)e, true);
                case ExpressionType.NotEqual:
                    return Equality((BinaryExpression)e, false);
                case ExpressionType.LessThan:
                    return Binary((BinaryExpression)e, "<");
                case ExpressionType.LessThanOrEqual:
                    return Binary((BinaryExpression)e, "<=");
                case ExpressionType.GreaterThan:
                    return Binary((BinaryExpression)e, ">");
                case ExpressionType.GreaterThanOrEqual:
                    return Binary((BinaryExpression)e, ">=");
                case ExpressionType.Add:
                case ExpressionType.AddChecked:
                    var add = (BinaryExpression)e;
                    // String addition becomes CONCAT, because + in MariaDB is numeric addition.
                    return add.Type == typeof(string) ? $"CONCAT({Translate(add.Left)}, {Translate(add.Right)})" : Binary(add, "+");
                case ExpressionType.Subtract:
                case ExpressionType.SubtractChecked:
                    return Binary((BinaryExpression)e, "-");
                case ExpressionType.Multiply:
                case ExpressionType.MultiplyChecked:
                    return Binary((BinaryExpression)e, "*");
                case ExpressionType.Divide:
                    return Binary((BinaryExpression)e, "/");
                case ExpressionType.Modulo:
                    return Binary((BinaryExpression)e, "%");
                case ExpressionType.Coalesce:
                    var coalesce = (BinaryExpression)e;
                    // ?? becomes IFNULL(left, right).
                    return $"IFNULL({Translate(coalesce.Left)}, {Translate(coalesce.Right)})";
                case ExpressionType.Conditional:
                    var c = (ConditionalExpression)e;
                    return $"(CASE WHEN {Translate(c.Test)} THEN {Translate(c.IfTrue)} ELSE {Translate(c.IfFalse)} END)";
                case ExpressionType.Call:
                    return Call((MethodCallExpression)e);
            }
            throw new NotSupportedException($"不支持的查询表达式：{e}");
        }

        private string Binary(BinaryExpression b, string op) => $"({Translate(b.Left)} {op} {Translate(b.Right)})";

        private string Member(MemberExpression m)
        {
            // A member of a mapped lambda parameter becomes a column through that parameter's
            // function. For example, with Table("t"), x.Name becomes t.`Name`.
            if (m.Expression is ParameterExpression p && _columns.TryGetValue(p, out var column)) return column(m.Member.Name);
            // On a Nullable, .Value is the value itself and .HasValue becomes IS NOT NULL. Any
            // other member, such as x.Customer.Name, throws.
            if (m.Expression != null && Nullable.GetUnderlyingType(m.Expression.Type) != null)
            {
                if (m.Member.Name == nameof(Nullable<int>.Value)) return Translate(m.Expression);
                if (m.Member.Name == nameof(Nullable<int>.HasValue)) return $"({Translate(m.Expression)} IS NOT NULL)";
            }
            throw new NotSupportedException($"不支持的查询成员：{m}");
        }

        /// <summary>
        /// 相等比较：与 null 比较为 IS NULL；条件与 true/false 比较为条件本身或其否定
        /// </summary>
        private string Equality(BinaryExpression b, bool equal)
        {
            Expression left = b.Left, right = b.Right;
            // A client value on the left is swapped to the right, so 5 == x.Id is handled like
            // x.Id == 5.
            if (IsClientValue(left) && !IsClientValue(right)) (left, right) = (right, left);
            if (IsClientValue(right))
            {
                var value = Evaluate(right);
                // Example: x.Deleted == null becomes (`Deleted` IS NULL), because = NULL never
                // matches in SQL.
                if (value == null) return $"({Translate(left)} IS {(equal ? "" : "NOT ")}NULL)";
                // (x.A > 1) == false becomes (NOT (...)). A plain bool column compared to true
                // still uses = with a parameter, because IsCondition rejects member nodes.
                if (value is bool flag && IsCondition(left)) return flag == equal ? Translate(left) : $"(NOT {Translate(left)})";
                return $"({Translate(left)} {(equal ? "=" : "<>")} {Parameter(value)})";
            }
            // When both sides depend on the row, a plain = or <> is used with no null handling.
            return Binary(b, equal ? "=" : "<>");
        }

        /// <summary>
        /// Lists the node kinds treated as already yielding a SQL boolean. Every Call counts,
        /// whatever method it is.
        /// </summary>
        private static bool IsCondition(Expression e)
        {
            e = StripConvert(e);
            switch (e.NodeType)
            {
                case ExpressionType.Call:
                case ExpressionType.Not:
                case ExpressionType.AndAlso:
                case ExpressionType.OrElse:
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                case ExpressionType.LessThan:
                case ExpressionType.LessThanOrEqual:
                case ExpressionType.GreaterThan:
                case ExpressionType.GreaterThanOrEqual:
                    return true;
            }
            return false;
        }

        private string Call(MethodCallExpression call)
        {
            var method = call.Method;
            var type = method.DeclaringType;
            var args = call.Arguments;
            // The open generic definition lets Availability<T> and CaseThen<T> match for any T.
            var generic = type.IsGenericType ? type.GetGenericTypeDefinition() : null;

            if (type == typeof(Function))
            {
                switch (method.Name)
                {
                    case nameof(Function.Count): return $"COUNT({Translate(args[0])})";
                    case nameof(Function.Sum): return $"SUM({Translate(args[0])})";
                    // With one argument the value is used as is; with two, the second becomes the
                    // IFNULL fallback.
                    case nameof(Function.Availability): return args.Count == 2 ? $"IFNULL({Translate(args[0])}, {Translate(args[1])})" : Translate(args[0]);
                    // The period and format arguments are evaluated on the client and cast to
                    // string.
                    case nameof(Function.DateFun): return DateFun(args[0], (string)Evaluate(args[1]), (string)Evaluate(args[2]));
                    case nameof(Function.From): return $"DATE_FORMAT({Translate(args[0])}, {Parameter(Evaluate(args[1]))})";
                }
            }
            if (generic == typeof(Availability<>))
            {
                if (method.Name == nameof(Availability<int>.Default)) return $"IFNULL({Translate(call.Object)}, {Translate(args[0])})";
                if (method.Name == nameof(Availability<int>.Sum)) return $"SUM({Translate(call.Object)})";
            }
            if (generic == typeof(CaseThen<>) && method.Name == nameof(CaseThen<int>.Else))
            {
                // Else ends a When(...).Then(...).Else(...) chain. Walking Object twice reaches
                // the When call, whose first argument is the test, and only that one WHEN is
                // rendered.
                var then = (MethodCallExpression)call.Object;
                var when = (MethodCallExpression)then.Object;
                return $"(CASE WHEN {Translate(when.Arguments[0])} THEN {Translate(then.Arguments[0])} ELSE {Translate(args[0])} END)";
            }
            if (type == typeof(Compare))
            {
                // Any Compare method other than GreaterThanOrEqual is rendered as <=.
                return $"({Translate(args[0])} {(method.Name == nameof(Compare.GreaterThanOrEqual) ? ">=" : "<=")} {Translate(args[1])})";
            }
            if (type == typeof(string))
            {
                switch (method.Name)
                {
                    // Only overloads that take a single string argument map to LIKE.
                    case nameof(string.Contains) when args.Count == 1 && args[0].Type == typeof(string): return Like(call.Object, args[0], "%{0}%");
                    case nameof(string.StartsWith) when args.Count == 1 && args[0].Type == typeof(string): return Like(call.Object, args[0], "{0}%");
                    case nameof(string.EndsWith) when args.Count == 1 && args[0].Type == typeof(string): return Like(call.Object, args[0], "%{0}");
                    case nameof(string.IsNullOrEmpty):
                        var value = Translate(args[0]);
                        // The empty string goes out as a parameter, giving (col IS NULL OR col =
                        // @pN).
                        return $"({value} IS NULL OR {value} = {Parameter(string.Empty)})";
                }
            }
            // The method is matched by name only, so any Contains not handled above lands here.
            if (method.Name == nameof(Enumerable.Contains))
            {
                // Enumerable.Contains(source, item)、MemoryExtensions.Contains(span, item)、List<T>.Contains(item)、ISubQuery<T>.Contains(item)
                if (call.Object == null && args.Count == 2) return In(args[0], args[1]);
                // Instance form, such as list.Contains(x.Id) or a subquery's Contains.
                if (call.Object != null && args.Count == 1) return In(call.Object, args[0]);
            }
            throw new NotSupportedException($"不支持的查询方法：{call}");
        }

        private string Like(Expression column, Expression value, string pattern)
        {
            // The search text must be evaluable on the client; its value is read here, not
            // translated.
            var text = (string)Evaluate(value);
            // Backslash is escaped first, then % and _, so they match literally. Example: "5%_off"
            // with StartsWith becomes "5\%\_off%".
            var escaped = text?.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
            // A null search text is sent as a null parameter.
            return $"({Translate(column)} LIKE {Parameter(escaped == null ? null : string.Format(pattern, escaped))})";
        }

        /// <summary>
        /// 集合包含：子查询为 IN (SELECT ...)；客户端集合为 IN (...)，空集合不匹配任何行
        /// </summary>
        private string In(Expression source, Expression item)
        {
            // C# 14 的 array.Contains 绑定到 MemoryExtensions，数组经 op_Implicit 转为 Span
            while (source is MethodCallExpression { Method.Name: "op_Implicit" } implicitCall) source = implicitCall.Arguments[0];
            source = StripConvert(source);
            // The collection itself is evaluated on the client, so it cannot depend on the row.
            var value = Evaluate(source);
            if (value is ISubQuerySql subQuery)
            {
                // The subquery's parameters are copied into this query's dictionary. Their
                // globally numbered names keep them from clashing.
                foreach (var parameter in subQuery.Parameters) _parameters[parameter.Key] = parameter.Value;
                return $"({Translate(item)} IN ({subQuery.Sql}))";
            }
            var items = value == null ? new List<object>() : ((IEnumerable)value).Cast<object>().ToList();
            // An empty or null collection becomes an always-false predicate, because IN () is not
            // valid SQL.
            if (items.Count == 0) return "(1 = 0)";
            // Each element becomes its own parameter; for example, three ids give IN (@p4, @p5,
            // @p6).
            return $"({Translate(item)} IN ({string.Join(", ", items.Select(Parameter))}))";
        }

        /// <summary>
        /// 日期分组标签：day 为 yyyy-MM-dd，week 为该周周一，month 为 yyyy-MM
        /// </summary>
        private string DateFun(Expression column, string statisticsType, string format)
        {
            var date = Translate(column);
            // WEEKDAY is 0 for Monday, so subtracting it moves the date back to that week's Monday
            // before formatting. month ignores format, and any other type, day included, uses the
            // caller's format.
            return statisticsType switch
            {
                "week" => $"DATE_FORMAT(DATE_SUB({date}, INTERVAL WEEKDAY({date}) DAY), {Parameter(MySqlFormat(format))})",
                "month" => $"DATE_FORMAT({date}, {Parameter("%Y-%m")})",
                _ => $"DATE_FORMAT({date}, {Parameter(MySqlFormat(format))})"
            };
        }

        /// <summary>
        /// Maps .NET date tokens to MariaDB specifiers, so yyyy-MM-dd HH:mm:ss becomes %Y-%m-%d
        /// %H:%i:%s. Other characters stay as typed.
        /// </summary>
        private static string MySqlFormat(string format) => format
            .Replace("yyyy", "%Y").Replace("MM", "%m").Replace("dd", "%d")
            .Replace("HH", "%H").Replace("mm", "%i").Replace("ss", "%s");

        private static Expression StripConvert(Expression e)
        {
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked) e = ((UnaryExpression)e).Operand;
            return e;
        }

        /// <summary>
        /// 不依赖 lambda 参数、也不含 SQL 函数的部分在客户端求值
        /// </summary>
        private bool IsClientValue(Expression e)
        {
            var finder = new ServerPartFinder(_columns.Keys);
            finder.Visit(e);
            // A subtree is client-side only when no lambda parameter of this translator and no SQL
            // helper member appears anywhere in it.
            return !finder.Found;
        }

        private static object Evaluate(Expression e)
        {
            switch (e)
            {
                case ConstantExpression constant:
                    return constant.Value;
                // Constants, static members and chains of captured fields are read by reflection
                // without compiling; a captured local, for example, is a field of the closure
                // constant.
                case MemberExpression member when member.Expression == null || member.Expression is ConstantExpression || member.Expression is MemberExpression:
                    var target = member.Expression == null ? null : Evaluate(member.Expression);
                    if (member.Expression != null && Nullable.GetUnderlyingType(member.Expression.Type) != null)
                    {
                        // A boxed Nullable arrives as either null or its underlying value, so
                        // HasValue is just a null test.
                        if (member.Member.Name == nameof(Nullable<int>.HasValue)) return target != null;
                        if (member.Member.Name == nameof(Nullable<int>.Value)) return target ?? throw new InvalidOperationException("Nullable object must have a value.");
                    }
                    return member.Member switch
                    {
                        FieldInfo field => field.GetValue(target),
                        PropertyInfo property => property.GetValue(target),
                        _ => Compile(e)
                    };
                default:
                    // Anything else, such as arithmetic or method calls, is compiled into a lambda
                    // and run once.
                    return Compile(e);
            }
        }

        /// <summary>
        /// The lambda is boxed to object so that value types fit Func&lt;object&gt;.
        /// </summary>
        private static object Compile(Expression e) =>
            Expression.Lambda<Func<object>>(Expression.Convert(e, typeof(object))).Compile(preferInterpretation: true)();

        /// <summary>
        /// 找出必须在服务端翻译的部分：lambda 参数、SQL 函数、子查询
        /// </summary>
        private sealed class ServerPartFinder : ExpressionVisitor
        {
            private readonly ICollection<ParameterExpression> _parameters;
            public bool Found { get; private set; }

            public ServerPartFinder(ICollection<ParameterExpression> parameters) => _parameters = parameters;

            /// <summary>
            /// Walking stops as soon as a server part is found.
            /// </summary>
            public override Expression Visit(Expression node) => Found ? node : base.Visit(node);

            protected override Expression VisitParameter(ParameterExpression node)
            {
                // Only this translator's own lambda parameters count; parameters of nested lambdas
                // do not.
                if (_parameters.Contains(node)) Found = true;
                return node;
            }

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                // A call on a helper type has to become SQL, so the whole subtree stays on the
                // server.
                if (IsSqlType(node.Method.DeclaringType)) Found = true;
                return base.VisitMethodCall(node);
            }

            protected override Expression VisitMember(MemberExpression node)
            {
                if (IsSqlType(node.Member.DeclaringType)) Found = true;
                return base.VisitMember(node);
            }

            protected override Expression VisitBinary(BinaryExpression node)
            {
                // Catches operators that are overloaded on a helper type.
                if (node.Method != null && IsSqlType(node.Method.DeclaringType)) Found = true;
                return base.VisitBinary(node);
            }

            private static bool IsSqlType(Type type)
            {
                if (type == null) return false;
                var definition = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
                // ISubQuery<> is listed so that a subquery's Contains is never run on the client,
                // where it throws.
                return definition == typeof(Function) || definition == typeof(Availability<>) || definition == typeof(Case) || definition == typeof(CaseWhen)
                    || definition == typeof(CaseThen<>) || definition == typeof(SqlValue) || definition == typeof(Compare) || definition == typeof(ISubQuery<>);
            }
        }
    }

    /// <summary>
    /// 子查询的 SQL 与参数
    /// </summary>
    internal interface ISubQuerySql
    {
        /// <summary>
        /// Read by In, which inlines this SQL and merges these parameters into the outer query.
        /// </summary>
        string Sql { get; }
        IDictionary<string, object> Parameters { get; }
    }
}
