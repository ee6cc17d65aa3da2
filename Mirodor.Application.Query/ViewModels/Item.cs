/*
 * A bare code and name pair, with no id.
 */
namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Item
    {
        public string Code { get; set; }

        public string Name { get; set; }
    }
}
