/*
 * Carries one material; Category is nullable, so a material can exist without a category.
 */
namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Material
    {
        public int Id { get; set; }

        public int? Category { get; set; }

        public string Group { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
