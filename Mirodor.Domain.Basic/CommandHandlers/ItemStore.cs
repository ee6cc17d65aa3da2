using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Basic.CommandHandlers
{
    /// <summary>
    /// The dictionary an item belongs to: by ItemId when one is given, otherwise by ItemCode, added
    /// with ItemName when no dictionary has that code. Null when neither finds or makes one.
    /// </summary>
    internal static class ItemStore
    {
        public static async Task<int?> Dictionary(IDefaultDb database, int itemId, string itemCode, string itemName)
        {
            if (itemId != 0) return (await database.From<T_SYS_ITEM>().Where(i => i.ITEM_ID == itemId).Single())?.ITEM_ID;
            if (string.IsNullOrEmpty(itemCode)) return null;

            var item = await database.From<T_SYS_ITEM>().Where(i => i.ITEM_CODE == itemCode).Single();
            return item?.ITEM_ID ?? (int)await database.Insert(new T_SYS_ITEM { ITEM_CODE = itemCode, ITEM_NAME = itemName });
        }
    }
}
