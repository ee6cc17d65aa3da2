/*
 * Result shape of the area list query in the warehouse service, mapped from T_WH_AREA rows;
 * Enabled is nullable.
 */
namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Area
    {
        public int Id { get; set; }

        public int Warehouse { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public bool? Enabled { get; set; }

        public string Remark { get; set; }
    }
}
