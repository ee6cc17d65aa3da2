using System.Globalization;

namespace Mirodor.Infrastructure.Utilities
{
    /// <summary>
    /// 树：把扁平的项按标识属性和上级属性组成树，序列化为根节点的数组，每个节点为 { Value, Children }。
    /// An item whose parent is null, is the item itself, or matches no item's id (0 for a root)
    /// is a root. Items keep their order; ids compare by value, so an int id matches an int? or
    /// long parent. Items on a parent cycle reach no root and are left out.
    /// </summary>
    public class Tree<T> : List<Tree<T>.Node>
    {
        public Tree()
        {
        }

        public Tree(IEnumerable<T> items, string idName, string parentName)
        {
            var id = typeof(T).GetProperty(idName) ?? throw new ArgumentException($"{typeof(T).Name}没有属性{idName}", nameof(idName));
            var parent = typeof(T).GetProperty(parentName) ?? throw new ArgumentException($"{typeof(T).Name}没有属性{parentName}", nameof(parentName));
            var nodes = (items ?? Enumerable.Empty<T>()).Select(i => new Node { Value = i }).ToList();
            var byId = new Dictionary<string, Node>();
            foreach (var node in nodes)
            {
                var key = Key(id.GetValue(node.Value));
                if (key != null) byId.TryAdd(key, node);
            }
            foreach (var node in nodes)
            {
                var key = Key(parent.GetValue(node.Value));
                if (key != null && byId.TryGetValue(key, out var up) && up != node)
                    up.Children.Add(node);
                else
                    Add(node);
            }
        }

        private static string Key(object value) => value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);

        public sealed class Node
        {
            public T Value { get; set; }

            public List<Node> Children { get; set; } = new();
        }
    }
}
