/*
 * Material view model that adds an id, an optional category, a group, a code and a name to the
 * material properties it inherits.
 */
namespace Mirodor.Application.Command.ViewModels
{
    using Infrastructure = Mirodor.Infrastructure.Configuration;

    public sealed class Material : Infrastructure.MaterialProperty
    {
        public int Id { get; set; }

        public int? Category { get; set; }

        public string Group { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
