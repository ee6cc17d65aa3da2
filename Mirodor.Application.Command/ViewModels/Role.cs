/*
 * Input for the create and modify role commands.
 */
namespace Mirodor.Application.Command.ViewModels
{
    public sealed class Role
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Remark { get; set; }
    }
}
