using Infrastructure = Mirodor.Infrastructure.Configuration;

namespace Mirodor.Application.Command.ViewModels
{
    public sealed class Material : Mirodor.Infrastructure.Configuration.MaterialProperty
    {
        public int Id { get; set; }

        public int? Category { get; set; }

        public string Group { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
