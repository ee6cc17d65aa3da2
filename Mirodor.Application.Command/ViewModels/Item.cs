/*
 * Input for the create and modify item commands.
 */
namespace Mirodor.Application.Command.ViewModels
{
    public sealed class Item
    {
        public int ItemListId { get; set; }
        public int ItemId { get; set; }
        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Read-only and always equal to Code, so it cannot be set separately.
        /// </summary>
        public string Id => Code;
        public string Name { get; set; }
        public string Remark { get; set; }
    }
}
