/*
 * Carries one category with its id, code, name and an integer Parent link.
 */
namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Category
    {
        public int Id { get; set; }

        public int Parent { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
