/*
 * Input for the create and modify order type commands. No holds a sequence of strings, and Menu
 * holds a dictionary of arbitrary values.
 */
using System.Collections.Generic;

namespace Mirodor.Application.Command.ViewModels
{
    public sealed class Ordtyp
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public IEnumerable<string> No { get; set; }

        public IDictionary<string, object> Menu { get; set; }
    }
}
