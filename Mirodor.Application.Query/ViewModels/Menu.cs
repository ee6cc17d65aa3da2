/*
 * Carries one menu entry with its integer parent, code, name, path and icon.
 */
namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Menu
    {
        public int Id { get; set; }

        public int Parent { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public string Icon { get; set; }
    }
}
