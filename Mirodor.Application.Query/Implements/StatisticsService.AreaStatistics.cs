/*
 * Builds one anonymous dashboard object of warehouse statistics, optionally narrowed to one area,
 * from a series of independent database queries run one after another. The nullable area is first
 * folded into tempArea, which the storage-list and cell queries use, while record, task and
 * storage-creation queries compare against the raw area value. Cell counts per laneway are merged
 * in memory into capacity totals and a per-laneway occupancy array, and the last seven days of
 * inbound and outbound quantities are aligned to a fixed day axis. When area is null, none of the
 * optional area filters are added, so every count covers the fixed area and class sets written
 * into each query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Order = Mirodor.Infrastructure.Database.SortOrder;

namespace Mirodor.Application.Query.Implements
{
    public sealed partial class StatisticsService : IStatisticsService
    {

        /// <summary>
        /// Returns an object whose property names form the shape the caller receives; renaming any
        /// of them changes that output.
        /// </summary>
        public async Task<object> Statistics(int? area)
        {
            // tempArea stays 0 when area is null, but no query reads it then, because every use
            // sits behind a null check.
            int tempArea = 0;
            if (area != null)
            {

                tempArea = area.Value;

                // Areas 7 and 8 fold to 6, and areas 2 and 3 fold to 1; any other area passes
                // through unchanged. For example, area 8 gives tempArea 6, and area 5 gives 5.
                if (area == 8 || area == 7)
                {
                    tempArea = 6;
                }
                if (area == 3 || area == 2)
                {
                    tempArea = 1;
                }
            }

            var goodsAgeStatusSchema = _database.From<V_SYS_ITEM_LIST, V_STORAGE_LIST>();
            // Only areas 2 and 7 narrow the join to the folded area. Every other value, including
            // null and 3 or 8, keeps the join on areas 1 and 6.
            if (area != null && (area == 2 || area == 7))
            {
                goodsAgeStatusSchema.Join(Join.Inner, (m, n) => n.AGE_STATUS == m.ITEM_LIST_CODE && n.AREA_ID == tempArea && (n.CLASS_ID == 2 || n.CLASS_ID == 3));
            }
            else
            {
                goodsAgeStatusSchema.Join(Join.Inner, (m, n) => n.AGE_STATUS == m.ITEM_LIST_CODE && (n.AREA_ID == 1 || n.AREA_ID == 6) && (n.CLASS_ID == 2 || n.CLASS_ID == 3));
            }
            // Counts storage rows per goods-age item, grouped by both item name and code and
            // ordered by code descending. Only the "goodsAgeStatus" item list takes part.
            var goodsAgeStatusList = await goodsAgeStatusSchema
            .Where((m, n) => m.ITEM_CODE == "goodsAgeStatus")
            .GroupBy((m, n) => m.ITEM_LIST_NAME)
            .GroupBy((m, n) => m.ITEM_LIST_CODE)
            .OrderBy((m, n) => m.ITEM_LIST_CODE, Order.Desc)
            .Select((m, n) => new { name = m.ITEM_LIST_NAME, value = Function.Count(n.STORAGE_ID) });

            // For areas 2 and 7 the tempArea filter is ANDed with the fixed area 1-or-6 condition
            // below, since each Where call adds a condition to the same query.
            var goodsTypeSchema = _database.From<V_STORAGE_LIST>().Lock(Lock.NoLock);
            if (area != null && (area == 2 || area == 7))
            {
                goodsTypeSchema.Where(r => r.AREA_ID == tempArea);
            }
            // Counts storage rows per goods name for classes 2 and 3; these counts are summed
            // later into the sixth area_statistics value.
            var goodsTypeList = await goodsTypeSchema
                .Where(r => (r.CLASS_ID == 2 || r.CLASS_ID == 3) && (r.AREA_ID == 1 || r.AREA_ID == 6)).GroupBy(r => r.GOODS_NAME).OrderBy(r => r.GOODS_NAME)
                .Select(r => new { name = r.GOODS_NAME, value = Function.Count(r.GOODS_NAME) });
            //巷道数据
            var cellSchema = _database.From<T_WH_CELL>().Lock(Lock.NoLock);
            // Unlike the storage-list queries, the cell queries filter by tempArea for any
            // non-null area, so area 3 counts the cells of area 1.
            if (area != null)
            {
                cellSchema.Where(r => r.AREA_ID == tempArea);
            }
            // Counts enabled, non-disabled cells per laneway as that laneway's capacity in max.
            var r_wh_cell = await cellSchema.Where(r => r.CELL_TYPE == "Cell" && r.CELL_FLAG == true && r.RUN_STATUS != "Disabled").GroupBy(r => r.CELL_LANEWAY).OrderBy(r => r.CELL_LANEWAY)
                 .Select(r => new { name = r.CELL_LANEWAY, max = Function.Count(r.CELL_LANEWAY) });

            var cellFullSchema = _database.From<T_WH_CELL>().Lock(Lock.NoLock);
            if (area != null)
            {
                cellFullSchema.Where(r => r.AREA_ID == tempArea);
            }
            // Uses the same filters as the capacity query plus a not-Empty status, so each
            // laneway's value counts its occupied cells.
            var cell_full = await cellFullSchema.Where(r => r.CELL_TYPE == "Cell" && r.CELL_STATUS != "Empty" && r.CELL_FLAG == true && r.RUN_STATUS != "Disabled")
                .GroupBy(r => r.CELL_LANEWAY).OrderBy(r => r.CELL_LANEWAY)
                .Select(r => new { name = r.CELL_LANEWAY, value = Function.Count(r.CELL_LANEWAY) });
            // caoweiList holds a single array whose entries line up with the laneway order of
            // r_wh_cell.
            var caoweiList = new List<int[]>();
            var xList = new List<int>();
            int xMax = 0, zMax = 0;
            // Sums capacity into xMax and occupancy into zMax, and stores each laneway's occupied
            // count in order. For example, laneways A with max 10 and B with max 8, where only A
            // has 4 occupied cells, give xMax 18, zMax 4 and xList [4, 0].
            foreach (var m in r_wh_cell) {

                xMax += m.max;
                // Laneways with no occupied cells are absent from cell_full, so the lookup can be
                // empty and 0 is stored instead.
                var l = cell_full.Where(r => r.name == m.name);
                if (l.Count() > 0)
                {
                    zMax += l.First().value;
                    xList.Add(l.First().value);

                }
                else
                {
                    xList.Add(0);
                }

            }
            caoweiList.Add (xList.ToArray());

            // The record and task counts below filter by the raw area, so area 3 matches rows with
            // area 3, not the folded area 1.
            var recordInSchema = _database.From<V_RECORD>().Lock(Lock.NoLock);
            if (area != null)
            {
                recordInSchema.Where(r => r.START_AREA_ID == area);
            }
            // The time window runs from midnight today to midnight tomorrow, with both ends
            // inclusive.
            var stockInNum = (await recordInSchema
               .Where(r => r.BEGIN_TIME >= DateTime.Now.Date && r.BEGIN_TIME <= DateTime.Now.Date.AddDays(1))
          .Where(r => (r.RECORD_TYPE == "Infeed"))
          .Single(r => new { Count = Function.Count(r.RECORD_ID) })).Count;

            var recordOutSchema = _database.From<V_RECORD>().Lock(Lock.NoLock);
            if (area != null)
            {
                recordOutSchema.Where(r => r.END_AREA_ID == area);
            }
            var stockOutNum = (await recordOutSchema
              .Where(r => r.BEGIN_TIME >= DateTime.Now.Date && r.BEGIN_TIME <= DateTime.Now.Date.AddDays(1))
          .Where(r => (r.RECORD_TYPE == "ApplyOut" || r.RECORD_TYPE == "PalletOut") )
          .Single(r => new { Count = Function.Count(r.RECORD_ID) })).Count;

            //入库任务量
            var manageInSchema = _database.From<V_MANAGE_MAIN>().Lock(Lock.NoLock);
            if (area != null)
            {
                manageInSchema.Where(r => r.START_AREA_ID == area);
            }
            // Counts today's tasks that end in area 1 or 6, optionally limited by starting area;
            // storage rows created today are added to this count below.
            var ManageAreaInNum = (await manageInSchema
             .Where(r => r.BEGIN_TIME >= DateTime.Now.Date && r.BEGIN_TIME <= DateTime.Now.Date.AddDays(1))
             .Where(r => r.END_AREA_ID == 1 || r.END_AREA_ID == 6)
             .Single(r => new { Count = Function.Count(r.MANAGE_ID) })).Count;

            var storageSchema = _database.From<V_STORAGE>().Lock(Lock.NoLock);
            if (area != null)
            {
                storageSchema.Where(r => r.APPLYIN_AREA == area);
            }
            var ManageHandInAreaStorageNum = (await storageSchema
             .Where(r => r.CREATE_TIME >= DateTime.Now.Date && r.CREATE_TIME <= DateTime.Now.Date.AddDays(1))
             .Single(r => new { Count = Function.Count(r.STORAGE_ID) })).Count;

            ManageAreaInNum = ManageAreaInNum + ManageHandInAreaStorageNum;

            //出库任务量
            var manageOutSchema = _database.From<V_MANAGE_MAIN>().Lock(Lock.NoLock);
            if (area != null)
            {
                manageOutSchema.Where(r => r.END_AREA_ID == area);
            }
            // Mirrors the inbound task count: tasks today that start in area 1 or 6, optionally
            // limited by ending area.
            var ManageAreaOutNum = (await manageOutSchema
                 .Where(r => r.BEGIN_TIME >= DateTime.Now.Date && r.BEGIN_TIME <= DateTime.Now.Date.AddDays(1))
                 .Where(r => r.START_AREA_ID == 1 || r.START_AREA_ID == 6)
                 .Single(r => new { Count = Function.Count(r.MANAGE_ID) })).Count;

          // Capacity minus occupied cells, that is, the number of empty enabled cells. With xMax
          // 18 and zMax 4 this gives 14.
          int cell_full_number = xMax - zMax;

            int cell_empty_number = 0;
            // Adds up the per-goods storage counts, which equals the total number of storage rows
            // matched by the goods-type query.
            foreach (var n in goodsTypeList) {
                cell_empty_number += n.value;
            }

            // Holds day-of-month labels for the last seven days, oldest first, so week[6] is
            // today.
            string[] week = new string[7];
            week[0] = DateTime.Now.Date.AddDays(-6).ToString("dd");
            week[1] = DateTime.Now.Date.AddDays(-5).ToString("dd");
            week[2] = DateTime.Now.Date.AddDays(-4).ToString("dd");
            week[3] = DateTime.Now.Date.AddDays(-3).ToString("dd");
            week[4] = DateTime.Now.Date.AddDays(-2).ToString("dd");
            week[5] = DateTime.Now.Date.AddDays(-1).ToString("dd");
            week[6] = DateTime.Now.Date.AddDays(0).ToString("dd");

            var recordListInSchema = _database.From<V_RECORD_LIST>().Lock(Lock.NoLock);
            if (area != null)
            {
                recordListInSchema.Where(r => r.START_AREA_ID == area);
            }
            // Sums item quantity per BEGIN_DATE over the last seven days and today; the loop below
            // matches BEGIN_DATE against "yyyy-MM-dd" strings.
            var stockinList = await recordListInSchema
                .Where(r => r.BEGIN_TIME >= DateTime.Now.Date.AddDays(-6) && r.BEGIN_TIME <= DateTime.Now.Date.AddDays(1))
                .Where(r => r.RECORD_TYPE == "Infeed").GroupBy(r => r.BEGIN_DATE).OrderBy(r => r.BEGIN_DATE)
                .Select(r => new { name = r.BEGIN_DATE, value = Function.Sum(r.QTY) });
            var recordListOutSchema = _database.From<V_RECORD_LIST>().Lock(Lock.NoLock);
            if (area != null)
            {
                recordListOutSchema.Where(r => r.END_AREA_ID == area);
            }
            var stockoutList = await recordListOutSchema
                .Where(r => r.BEGIN_TIME >= DateTime.Now.Date.AddDays(-6) && r.BEGIN_TIME <= DateTime.Now.Date.AddDays(1))
                .Where(r => r.RECORD_TYPE == "ApplyOut" || r.RECORD_TYPE == "PalletOut")
                .GroupBy(r => r.BEGIN_DATE).OrderBy(r => r.BEGIN_DATE)
                .Select(r => new { name = r.BEGIN_DATE, value = Function.Sum(r.QTY) });

            // Days without a matching group keep the array default of 0.
            decimal[] in_qty = new decimal[week.Length];
            decimal[] out_qty = new decimal[week.Length];
            for (int i = 0; i < week.Length; i++)
            {
                // Index i maps to the day i - 6 from today, the same offsets used to build the
                // week labels, so each quantity lines up with its label.
                var l = from n in stockinList where n.name == DateTime.Now.Date.AddDays(i - 6).ToString("yyyy-MM-dd") select n;
                if (l.Count() > 0)
                {

                    try
                    {
                        // The summed quantity is halved before it is stored.
                        in_qty[i] = l.First().value / 2;
                    }
                    catch
                    {
                        in_qty[i] = 0;
                    }
                }

                var l2 = from n in stockoutList where n.name == DateTime.Now.Date.AddDays(i - 6).ToString("yyyy-MM-dd") select n;
                if (l2.Count() > 0)
                {
                    try
                    {
                        out_qty[i] = l2.First().value / 2;
                    }
                    catch
                    {
                        out_qty[i] = 0;
                    }
                }
            }
            var itemSchema = _database.From<V_STORAGE_LIST>().Lock(Lock.NoLock);
            if (area != null && (area == 2 || area == 7))
            {
                itemSchema.Where(r => r.AREA_ID == tempArea);
            }
            // Per-goods storage counts that also carry the goods code, grouped by name and code,
            // with the same area and class filters as goodsTypeList.
            var item_v1 = await itemSchema
                  .Where(r => (r.CLASS_ID == 2 || r.CLASS_ID == 3)&&(r.AREA_ID==1 || r.AREA_ID == 6))
                  .GroupBy(r => r.GOODS_NAME).GroupBy(r => r.GOODS_CODE).OrderBy(r => r.GOODS_NAME)
                  .Select(r => new { name = r.GOODS_NAME, code = r.GOODS_CODE, value = Function.Count(r.GOODS_NAME) });

            var errorSchema = _database.From<V_MANAGE_MAIN>().Lock(Lock.NoLock);
            if (area != null)
            {
                errorSchema.Where(r => r.START_AREA_ID == area || r.END_AREA_ID == area);
            }
            // Returns every task for the area, or for all areas, ordered by begin time, with an
            // empty string in place of a null or empty request number.
            var errorList = await errorSchema
                   .OrderBy(r => r.BEGIN_TIME)
                   .Select(r => new { STOCK_BARCODE=r.STOCK_BARCODE,END_CELL_NAME=r.END_CELL_CODE,GOODS_NAME=r.GOODS_NAME,REQUEST_NO=string.IsNullOrEmpty(r.REQUEST_NO)?"":r.REQUEST_NO });

            var blockSchema = _database.From<V_MANAGE_MAIN>().Lock(Lock.NoLock);
            if (area != null)
            {
                blockSchema.Where(r => r.START_AREA_ID == area || r.END_AREA_ID == area);
            }
            // Picks tasks in any of the six listed blocked or failure statuses, oldest first.
            var blockList = await blockSchema
                  .Where(r => r.MANAGE_STATUS == "Blocked"
                  || r.MANAGE_STATUS == "WaiteWmsResult"
                  || r.MANAGE_STATUS == "UploadError"
                  || r.MANAGE_STATUS == "WmsResultFail"
                  || r.MANAGE_STATUS == "ScanError"
                  || r.MANAGE_STATUS == "AgvFail")
                  .OrderBy(r => r.BEGIN_TIME)
                  .Select();

            // Each alarm line joins barcode, start cell name and remark with hyphens; the Select
            // is lazy, so Count below and later enumeration each run over blockList.
            var colorList = blockList.Select(r => new { text = $"{r.STOCK_BARCODE}-{r.START_CELL_NAME}-{r.MANAGE_REMARK}" });

            // The area_statistics array order is fixed: today's infeed records, today's outfeed
            // records, inbound tasks plus today's new storage, outbound tasks, empty cells, and
            // storage row total.
            return new
            {
                goodsAgeStatusList = goodsAgeStatusList,
                goodsTypeList = goodsTypeList,
                robotStateList = r_wh_cell,
                caoweiList = caoweiList,
                cell_capacity = new { total = xMax, full = zMax },
                area_statistics = new int[] { stockInNum, stockOutNum, ManageAreaInNum, ManageAreaOutNum, cell_full_number, cell_empty_number },
                manage_his_xAxis_data = week,
                manage_his_receipts_data = in_qty,
                manage_his_consignment_data = out_qty,
                item_v1 = item_v1,
                errorList=errorList,
                alarm = new { type = "报警", count = colorList.Count() },
                colorList=colorList
            };
        }
    }
}
