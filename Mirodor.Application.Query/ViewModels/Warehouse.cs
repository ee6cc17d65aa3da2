/*
 * Result shape of the warehouse list query, mapped from T_WH_WAREHOUSE rows; Enabled is nullable.
 */
namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Warehouse
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public bool? Enabled { get; set; }

        public string Remark { get; set; }
    }
}
