/*
 * Builds one dashboard object for an optional area, where null or 0 means every area. It runs
 * several queries: items joined to storage, cells, record lines joined to records, and active
 * tasks joined to storage. It then counts or buckets the returned rows in memory. A configured
 * daily cutoff time, read from sys under the key boardtime, decides whether the day labels and the
 * trend window start at today or at yesterday. All results go into one anonymous object with fixed
 * property names.
 */
using AutoMapper;
using Mirodor.Application.Query.DTO.Response;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.IExtensions;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Mirodor.Infrastructure.NoSql.IExtensions;
using Mirodor.Infrastructure.Soap.IExtensions;
using Mirodor.Infrastructure.Configuration.IExtensions;
using Mirodor.Application.Query.DTO.Request;
using Mirodor.Infrastructure.Utilities.Extensions;

namespace Mirodor.Application.Query.Implements {
    /// <summary>
    /// 统计首页服务
    /// </summary>
    public sealed partial class StatisticsService:IStatisticsService {      

        /// <summary>
        /// 统计首页24小时数据,03:00之前查询前1天的数据，03:00之后查询当天的数据
        /// </summary>
        public async Task<object> GetDashboard(int? area) {
            // Null becomes 0, and 0 turns off the WhereIf and join filters that use tempArea. The
            // record and task joins further down test the original area against null instead, so
            // an explicit 0 there keeps only rows with AREA_ID 0.
            var tempArea = area ?? 0;
            // There are eight slots, but the label loop fills only indexes 0 to 6 because
            // manage_his_one is 7, so the last slot stays null.
            var manage_his_xAxis_data = new string[8];//24小时走势图x轴标签
            // Only the row count of this joined item query reaches the result, as itemNum.
            var itemList = await db.Schema<V_SYS_ITEM_LIST, V_STORAGE_LIST>().MapTo()
                .Join<V_STORAGE_LIST>((a, b) => a.ITEM_NO == b.ITEM_NO, inv => tempArea == 0 || inv.AREA_ID == tempArea)
                .Query<V_SYS_ITEM_LIST>();
            var storageList = await db.Schema<V_STORAGE_LIST>().MapTo().WhereIf(tempArea > 0, storage => storage.AREA_ID == tempArea)
                .Query();
            var view5sWarnNum = storageList.Where(storage => (storage as V_STORAGE_LIST).STOCK_DATE.ToDateTime(default).IsEarly(DateTime.Now.AddMonths(5)))?.Count();

            // A cell counts as occupied when LOCK_STATUS is "1" or CELL_STATUS is "1".
            // WhereIf(true, ...) always applies that condition.
            var cellOccupancyNum = await db.Schema<T_WH_CELL>().WhereIf(tempArea > 0, cell => cell.AREA_ID == tempArea).WhereIf(true, cell => cell.LOCK_STATUS == "1" || cell.CELL_STATUS == "1")
                .Count();
            // This is the total cell count for the same area filter. The result derives
            // cellEmptyNum from it: for example, 120 cells with 45 occupied gives 75.
            var cellAllNum = await db.Schema<T_WH_CELL>().WhereIf(tempArea > 0, cell => cell.AREA_ID == tempArea)
                .Count();

            List<int[]> indList = new List<int[]>() { };
            List<int> carryNumList = new List<int>();
            int maxNum = 0;
            int maxNum1 = 0;
            var splitSecond = await sys.GetConfigString("boardtime");
            var manage_his_one = 7;//出入库统计天数
            var record_his_one = 1;//出入库走势图天数
            // boardtime is placed after a literal 0 in the hour field and then parsed back as
            // HH:mm:ss. For example, 3:00:00 yields today at 03:00:00. A value that does not form
            // that pattern after the prefix makes ParseExact throw.
            var splitDate = DateTime.ParseExact(DateTime.Now.ToString($"yyyy-MM-dd 0{splitSecond}"), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
            // True before the cutoff. In that case the labels and the trend window below still
            // report the previous day.
            var timeType = DateTime.Now < splitDate;
            for (int i = 0; i < manage_his_one; i++) {
                // Before the cutoff, slot i is i+1 days back, so slot 0 is yesterday and slot 6 is
                // seven days back. After the cutoff, slot i is i days back, so slot 0 is today.
                var dayOne = timeType ? -i - 1 : -i;
                manage_his_xAxis_data[i] = DateTime.Now.AddDays(dayOne).ToString("MM/dd");
            }
            // All matching record lines are loaded at once and then bucketed in memory by the loop
            // below.
            var recordIds = await db.Schema<V_RECORD_LIST, V_RECORD>().MapTo()
              .Join<V_RECORD>((a, b) => a.RECORD_ID == b.RECORD_ID, inv => area == null || inv.AREA_ID == area)
              .Query<V_RECORD_LIST>();
            // Only index 0 of these arrays is ever filled, because record_his_one is 1. Indexes 1
            // to 7 stay 0.
            var record_his_inData = new decimal[8];//出入库走势图数据
            var record_his_outData = new decimal[8];

            //出入库走势图数据
            foreach (var item in recordIds)
            {
                // A line counts for slot i when its CREATE_TIME IsEarly the upper date and is not
                // IsEarly the lower date. With i = 0 before the cutoff, upper is today 00:00 and
                // lower is yesterday 00:00. After the cutoff they are tomorrow 00:00 and today
                // 00:00. OPER_TYPE_NAME "入库" adds to the inbound array and "出库" to the outbound
                // array.
                for (int i = 0; i < record_his_one; i++)
                {

                    //入库统计(查询时间需要加减07:00或者03:00之前和之后)
                    if (timeType)
                    {
                        //需要查询昨天的时间判断  
                        if ((item as V_RECORD_LIST).OPER_TYPE_NAME == "入库" && (item as V_RECORD_LIST).CREATE_TIME.ToDateTime(default).IsEarly(DateTime.Now.AddDays(-i-1+record_his_one).Date) && !(item as V_RECORD_LIST).CREATE_TIME.ToDateTime(default).IsEarly(DateTime.Now.AddDays(-i-2+record_his_one).Date))
                        {
                            record_his_inData[i]++;
                        } else if ((item as V_RECORD_LIST).OPER_TYPE_NAME == "出库" && (item as V_RECORD_LIST).CREATE_TIME.ToDateTime(default).IsEarly(DateTime.Now.AddDays(-i-1+record_his_one).Date) && !(item as V_RECORD_LIST).CREATE_TIME.ToDateTime(default).IsEarly(DateTime.Now.AddDays(-i-2+record_his_one).Date)) {
                            record_his_outData[i]++;
                        } 
                    } else
                    {
                        if ((item as V_RECORD_LIST).OPER_TYPE_NAME == "入库" && (item as V_RECORD_LIST).CREATE_TIME.ToDateTime(default).IsEarly(DateTime.Now.AddDays(-i+record_his_one).Date) && !(item as V_RECORD_LIST).CREATE_TIME.ToDateTime(default).IsEarly(DateTime.Now.AddDays(-i-1+record_his_one).Date))
                        {
                            record_his_inData[i]++;
                        }
                        else if ((item as V_RECORD_LIST).OPER_TYPE_NAME == "出库" && (item as V_RECORD_LIST).CREATE_TIME.ToDateTime(default).IsEarly(DateTime.Now.AddDays(-i+record_his_one).Date) && !(item as V_RECORD_LIST).CREATE_TIME.ToDateTime(default).IsEarly(DateTime.Now.AddDays(-i-1+record_his_one).Date))
                        {
                            record_his_outData[i]++;
                        }
                    }

                }

            }
            // Active tasks are rows with MANAGE_KIND 2 and with MANAGE_STATUS and OPER_STATE both
            // "1". The storage join applies the area filter.
            var manageIds = await db.Schema<V_MANAGE_MAIN, V_STORAGE>()
                .Join<V_STORAGE>((a, b) => a.STOCK_ID == b.STOCK_ID, inv => area == null || inv.AREA_ID == area)
                .Query<V_MANAGE_MAIN>(Query.Body<V_MANAGE_MAIN>(m => m.MANAGE_KIND == 2 && m.MANAGE_STATUS == "1" && m.OPER_STATE == "1"));
            // Rows are reduced to barcode, start cell and remark. manageInNum and manageOutNum
            // count remarks equal to "入库" and "出库".
            var manageList = manageIds.Select(r => new V_MANAGE_MAIN { STOCK_BARCODE = r.STOCK_BARCODE, START_CELL_NAME = r.START_CELL_NAME, MANAGE_REMARK = r.MANAGE_REMARK });
            // This reads the carry-count view with raw SQL and converts the rows to dynamics.
            // CARRY_WAY_ID and CARRY_COUNT must convert to int, or Convert.ToInt32 throws.
            var carryList = (await db.Query<Dictionary<string, string>>("select  *  from  DBO.V_MANAGE_CARRY_COUNT")).ToDynamics();
            if (carryList != null)
            {
                foreach (var carryItem in carryList)
                {
                    carryNumList.Add(Convert.ToInt32(carryItem.CARRY_WAY_ID));
                    maxNum += Convert.ToInt32(carryItem.CARRY_COUNT);
                }
                // The whole list is pushed as one [previous, running total] pair. For example,
                // carry counts 3 and 5 add [0, 8].
                indList.Add(new int[2] { maxNum1, maxNum });
                maxNum1 = maxNum;
            }
            // Uses the same filter as manageIds. The rows are returned whole as manageNum and
            // counted as manageAllNum.
            var manageAllList = await db.Schema<V_MANAGE_MAIN, V_STORAGE>()
                .Join<V_STORAGE>((a, b) => a.STOCK_ID == b.STOCK_ID, inv => area == null || inv.AREA_ID == area)
                .Query<V_MANAGE_MAIN>(Query.Body<V_MANAGE_MAIN>(m => m.MANAGE_KIND == 2 && m.MANAGE_STATUS == "1" && m.OPER_STATE == "1"));
            var manageAllNum = manageAllList.Count();

            var manageRemarkIds = await db.Schema<V_MANAGE_MAIN, V_STORAGE>()
              .Join<V_STORAGE>((a, b) => a.STOCK_ID == b.STOCK_ID, inv => area == null || inv.AREA_ID == area)
              .Query<V_MANAGE_MAIN>(Query.Body<V_MANAGE_MAIN>(m => m.MANAGE_KIND == 2 && m.MANAGE_STATUS == "1" && m.OPER_STATE == "1"));
            var manageRemarkList = manageRemarkIds.Select(r => new v<string>($"{r.STOCK_BARCODE}-{r.START_CELL_NAME}-{r.MANAGE_REMARK}"));
            var data = new
            {
                itemNum = itemList.Count(),
                view5sWarnNum = 0,
                manage_his_xAxis_data,
                record_his_inData,
                record_his_outData,
                cellOccupancyNum,
                cellEmptyNum = cellAllNum - cellOccupancyNum,
                manageInNum = manageList.Count(m => m.MANAGE_REMARK == "入库"),
                manageOutNum = manageList.Count(m => m.MANAGE_REMARK == "出库"),
                manageAllNum = manageAllNum,
                manageNum = manageAllList,
            };

            return data;

        }
    }
}
