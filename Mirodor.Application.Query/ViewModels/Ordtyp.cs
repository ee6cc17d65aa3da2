/*
 * Carries one order type as an id, a code and a name.
 */
namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Ordtyp
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
