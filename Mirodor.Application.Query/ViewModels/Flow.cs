/*
 * Describes a flow as a graph: Nodes holds its steps and Paths holds links with integer Source and
 * Target ends and an optional Label.
 */
using System.Collections.Generic;

namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Flow
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public IEnumerable<Node> Nodes { get; set; }

        public IEnumerable<Path> Paths { get; set; }

        public sealed class Node
        {
            public int Id { get; set; }

            public string Name { get; set; }

            public string Type { get; set; }

            public string Enter { get; set; }

            public int? Alive { get; set; }

            /// <summary>
            /// Maps an integer key to a jagged string array, so each key carries rows of string
            /// cells.
            /// </summary>
            public IDictionary<int, string[][]> Detail { get; set; }
        }

        public sealed class Path
        {
            public int Id { get; set; }

            public int Source { get; set; }

            public int Target { get; set; }

            public string Label { get; set; }
        }
    }
}
