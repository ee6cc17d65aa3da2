/*
 * Serves the TV board, LED screen and stock-summary views by reading through the IDefaultDb given
 * to the constructor. GetTvStatistics creates a grouped per-line SQL query task and awaits it only
 * after it has collected board timings and station counts. It reads the first three grouped rows
 * positionally, or returns { code = 500 } when there are none. GetTVLedInfo gathers line-1 entries
 * of online LED screens. StockStatistics sums stock quantity per goods name, optionally split by
 * goods status.
 */
using AutoMapper;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Order = Mirodor.Infrastructure.Database.SortOrder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;



namespace Mirodor.Application.Query.Implements
{
    public sealed partial class StatisticsService : Interfaces.IStatisticsService
    {
        private readonly IMapper _mapper;

        private readonly IDefaultDb _database;
        public StatisticsService(IDefaultDb database, IMapper mapper)
        {
            _database = database;
            _mapper = mapper;
        }

        /// <summary>
        /// 实时库存统计
        /// </summary>
        /// <returns></returns>
        public async Task<object> GetTvStatistics(int? area)
        {
            // Groups T_TV_BASE rows by PROD_LINE, skipping MIN_NO '1'. Each group gives its latest
            // UPDATE_TIME and an "on/total" string in which "on" counts TV_STATUS = 1; for
            // example, 3 of 5 gives "3/5". A null area keeps every line.
            var sql = "SELECT max(BK.UPDATE_TIME) as time,cast(sum(case  when BK.TV_STATUS=1 then 1 else 0 end) as varchar(5))+'/'+cast(count(BK.TV_STATUS) as varchar(5)) as status FROM [PS_V2_HSM].[dbo].[T_TV_BASE] AS BK where (@id is null or BK.PROD_LINE = @id or @id is null ) and MIN_NO != '1' group by BK.PROD_LINE";
            // This task is not awaited here. It is awaited only after the loops and the station
            // query below.
            var sqlTask = _database.SqlQuery<dynamic>(
                sql,
                new Dictionary<string, object>
                {
                    { "@id", area }
                });
            List<dynamic> data = new List<dynamic>();
            // PROD_LINE 1 to 4 and MIN_NO 1 to 6 are fixed ranges. That makes 24 board queries,
            // plus one path query for each board that has a PCBA_RFID.
            for (int i = 1; i <= 4; i++)
            {
                for (int j = 1; j <= 6; j++)
                {
                    var inLinePcbaSub = await _database.From<T_TV_BASE>().Where(o => o.PROD_LINE == i && o.MIN_NO == j && o.PCBA_RFID != null).Select();
                    foreach (var pcba in inLinePcbaSub)
                    {
                        // Picks this board's path events with operate code "1650021", newest
                        // first. SingleAsync takes one row from that schema, and a board with no
                        // such event is skipped.
                        var schema = _database.From<T_PATH_STATUS>().Where(r => r.TV_ID == pcba.TV_ID).Where(r => r.OPERATE_CODE == "1650021").OrderBy(r => r.OPERATE_TIME, Order.Desc);
                        T_PATH_STATUS? pathStatus = await schema.SingleAsync();
                        if (pathStatus == null)
                        {
                            continue;
                        }
                        // Elapsed time since that event, measured against local time.
                        // Convert.ToDateTime throws if OPERATE_TIME cannot convert.
                        TimeSpan timeString = DateTime.Now - Convert.ToDateTime(pathStatus.OPERATE_TIME);
                        dynamic d = new
                        {
                            pcba = pcba,
                            timeString = timeString
                        };
                        data.Add(d);
                    }
                }
            }

            //查询工位状态
            var process = await _database.From<T_PROCESS_LIST>().Lock(Lock.WITH_UR).
                Select();

            //运行中
            var running = process.Where(d => d.STATUS == "1").Count();
            //休息
            var rest = process.Where(d => d.STATUS == "0").Count();


            // The leader query matches LINE_ID equal to area or null. Descending order puts NULL
            // rows last in SQL Server, and only the first row's zbz is used. A null area can match
            // only rows whose LINE_ID is null.
            var res = (await sqlTask).ToList();
            //加组长
            var zbz = (await _database.SqlQuery<dynamic>(@"select isnull(W_USER_CNAME, '') as zbz from V_1650030_LINE_LEADER 
where LINE_ID = @id OR LINE_ID is null order by LINE_ID DESC",
                new Dictionary<string, object>
                {
                    { "@id", area }
                }))
                .FirstOrDefault();


            if (res.Count() > 0)
            {
                // 创建三个字符串数组
                string[] retLarr = new string[2];
                string[] retTarr = new string[2];
                string[] retWarr = new string[2];
                // Rows are read by position: row 0 fills zubian, row 1 ljql, row 2 clsj. Each
                // "on/total" string splits into two parts, for example "3/5" gives ["3","5"]. Rows
                // past the third are ignored, and a missing row leaves its array as two nulls.
                for (int i = 0; i < res.Count(); i++)
                {
                    // 拆分字符串
                    string[] parts = res[i].status.Split('/');
                    if (i == 0) { retTarr = parts; continue; }
                    if (i == 1) { retLarr = parts; continue; }
                    if (i == 2) { retWarr = parts; continue; }
                }

                // script lists T_SCRIPT_GOAL rows whose IS_DOWNLOAD is null. Backslashes become
                // slashes, FILE_STATUS '0' shows as Finished and any other value shows as Running.
                return new
                {
                    data = data,
                    //脚本运行状态
                    script = (await _database.SqlQuery<dynamic>(@"SELECT REPLACE(FILE_PATH,'\\','/') as FILE_PATH,FILE_NAME as CNAME,case when FILE_STATUS='0' then 'Finished' else 'Running' end as STATUS ,
isnull(CreateUsrId,'-') as CreateUsrId FROM  T_SCRIPT_GOAL where IS_DOWNLOAD is null")).ToList(),
                    //线体整体状态
                    shebei = new
                    {
                        running = running,
                        rest = rest
                    },
                    zbz = zbz,
                    zubian = retTarr,
                    ljql = retLarr,
                    clsj = retWarr
                };
            }

            // This path is reached only when the grouped query returns no rows. The board timings
            // and station counts gathered above are then dropped.
            return new { code = 500 };
        }


        /// <summary>
        /// 查询LED在网IP
        /// </summary>
        /// <returns></returns>
        public async Task<object> GetTVLedInfo(string ip)
        {
            // 第一次查询：获取在线的 LED 显示器
            var ledMainSchema = _database.From<T_LED_MAIN>()
                .Lock(Lock.WITH_UR)
                .Where(r => r.IS_SEND == "0" && r.LED_STATUS == "1");

            // 如果 ip 不为空
            if (!string.IsNullOrEmpty(ip))
            {
                ledMainSchema.Where(r => r.LED_IP == ip);
            }
            // 执行查询并返回异步结果
            var ledMains = await ledMainSchema.Select();

            List<T_LED_LIST> ledListInfo = new List<T_LED_LIST>();
            // Issues one extra query per screen, reading with the WITH_UR hint. Every matching row
            // for LINE_NO "1" is appended in screen order.
            foreach (var m in ledMains)
            {
                var ledList = await _database.From< T_LED_LIST>()
                   .Lock(Lock.WITH_UR)
                   .Where(r => r.LED_ID == m.LED_ID && r.LINE_NO == "1")//线体1号箭头
                   .Select();
                foreach (var n in ledList)
                {
                    ledListInfo.Add(n);
                }
            }
            return new
            {
                Data = ledListInfo
            };
        }


        /// <summary>
        /// 库存统计
        /// </summary>
        /// <returns></returns>
        public async Task<object> StockStatistics(bool bQC)
        {
            //库存数量统计
            var xDates = new List<string>();
            // The chart has a single x-axis label, the current local time. Each series below
            // carries exactly one value for it.
            xDates.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            // Excludes AREA_ID 300000 and GOODS_ID 5 and 9, groups by goods name and sorts by
            // name.
            var stockSchema = _database.From<V_STORAGE_LIST>().Lock(Lock.WITH_UR)
                .Where(r => r.AREA_ID != 300000)
                .Where(r => r.GOODS_ID != 5 && r.GOODS_ID != 9)
                .GroupBy(r => r.GOODS_NAME)
                .OrderBy(r => r.GOODS_NAME, Order.Asc);

            // With bQC, GOODS_STATUS becomes a second grouping and sort key, so each goods name
            // yields one row per status.
            if (bQC)
            {
                //如果是进入待检
                stockSchema = stockSchema.GroupBy(r => r.GOODS_STATUS);
                stockSchema = stockSchema.OrderBy(r => r.GOODS_STATUS, Order.Asc);
            }

            IEnumerable<dynamic> stockData;

            if (bQC)
            {
                // Names containing "托盘" get "数量" appended. Any other name gets its status as a
                // prefix and "EA" as a suffix, so status A and name X become "AXEA".
                stockData = (await stockSchema.Select(r => new { r.GOODS_NAME, r.GOODS_STATUS, value = Function.Sum(r.QTY) })).Select(r =>
                    new
                    {
                        name = r.GOODS_NAME.Contains("托盘") ? $"{r.GOODS_NAME}数量" : $"{r.GOODS_STATUS}{r.GOODS_NAME}EA",
                        value = r.value
                    });


            }
            else
            {
                stockData = (await stockSchema.Select(r => new { r.GOODS_NAME, value = Function.Sum(r.QTY) })).Select(r =>
                    new
                    {
                        name = r.GOODS_NAME.Contains("托盘") ? $"{r.GOODS_NAME}数量" : $"{r.GOODS_NAME}EA",
                        value = r.value
                    });
            }
            var dataList = new List<StockStatisticsData>();
            foreach (var gp in stockData)
            {
                var data = new StockStatisticsData();
                data.Name = gp.name;
                // Each series holds a single string value matching the single x-axis label.
                data.Data = new string[] { Convert.ToString(gp.value) };
                dataList.Add(data);
            }

            return new
            {
                xAxisData = xDates.ToArray(),
                StockData = dataList

            };

        }
    }
}
