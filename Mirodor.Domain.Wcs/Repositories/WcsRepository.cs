/*
 * Reads and writes the three tables shared with the WCS. Pending requests, unsynced control orders
 * and unsynced stations are read in id order and mapped to models. Each later log or sync call
 * updates the row it was given by id, so the next scan skips it. Control orders are also created
 * per task for the shared services, and the delete, status and priority writes touch every order
 * with that MANAGE_ID.
 */
using Mirodor.Domain.Wcs.Enums;
using Mirodor.Domain.Wcs.Models;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Wcs.Repositories
{
    /// <summary>
    /// A request is pending while REQUEST_STATUS is 0 (1 handled, 2 refused). A control order is
    /// unsynced while CONTROL_STATUS differs from PRE_STATUS; the states this program writes
    /// itself set both. A station is unsynced while SYNC_ISFULL is null or differs from
    /// STATION_ISFULL.
    /// </summary>
    public sealed class WcsRepository : IWcsRepository
    {
        private readonly IDefaultDb _database;

        public WcsRepository(IDefaultDb database)
        {
            _database = database;
        }

        public async Task<IEnumerable<InputModel>> GetInputs()
        {
            var rows = await _database.From<T_IO_REQUEST>().Where(r => r.REQUEST_STATUS == 0).OrderBy(r => r.REQUEST_ID).Select();
            // ToList builds the models once. A null function becomes 0, which AcceptInputCommand's
            // validation then refuses.
            return rows.Select(r => new InputModel
            {
                Id = r.REQUEST_ID.GetValueOrDefault(),
                Function = r.REQUEST_FUNCTION.GetValueOrDefault(),
                Warehouse = r.REQUEST_WAREHOUSE,
                Device = r.DEVICE_CODE,
                Barcode = r.STOCK_BARCODE,
                Task = r.MANAGE_ID.GetValueOrDefault(),
                Parameters = r.REQUEST_PARAMETERS,
                Remark = r.REQUEST_REMARK,
            }).ToList();
        }

        public Task LogInput(int id, string errorMessage, string para02)
        {
            // Any non-null message, even an empty one, marks the request refused (2); only null
            // marks it handled (1).
            var status = errorMessage == null ? 1 : 2;
            var now = DateTime.Now;
            return _database.From<T_IO_REQUEST>().Where(r => r.REQUEST_ID == id).Update(r => new T_IO_REQUEST
            {
                REQUEST_STATUS = status,
                REQUEST_PARA02 = para02,
                ERROR_TEXT = errorMessage,
                HANDLE_TIME = now,
            });
        }

        public async Task<IEnumerable<OutputModel>> GetUnsyncedOutputs()
        {
            var rows = await _database.From<T_IO_CONTROL>().Where(c => c.CONTROL_STATUS != c.PRE_STATUS).OrderBy(c => c.CONTROL_ID).Select();
            return rows.Select(c => new OutputModel
            {
                Id = c.CONTROL_ID.GetValueOrDefault(),
                Task = c.MANAGE_ID.GetValueOrDefault(),
                Barcode = c.STOCK_BARCODE,
                PreState = c.PRE_STATUS.GetValueOrDefault(),
                State = c.CONTROL_STATUS.GetValueOrDefault(),
                Message = c.CONTROL_REMARK,
            }).ToList();
        }

        public Task SyncOutput(int id, int state, bool final)
        {
            // Only PRE_STATUS is written. If the WCS changed CONTROL_STATUS again after the scan,
            // for example syncing 10 while it already wrote 999, the row stays unsynced and is
            // read on the next poll.
            var schema = _database.From<T_IO_CONTROL>().Where(c => c.CONTROL_ID == id);
            // SyncOutputCommandHandler passes final for states of 999 and above, and only then is
            // END_TIME stamped.
            if (final)
            {
                var now = DateTime.Now;
                return schema.Update(c => new T_IO_CONTROL { PRE_STATUS = state, END_TIME = now });
            }
            return schema.Update(c => new T_IO_CONTROL { PRE_STATUS = state });
        }

        public async Task<IEnumerable<StationModel>> GetUnsyncedStations()
        {
            var rows = await _database.From<T_IO_STATION>().Where(s => s.SYNC_ISFULL == null || s.SYNC_ISFULL != s.STATION_ISFULL).OrderBy(s => s.STATION_ID).Select();
            // A null STATION_ISFULL maps to false, which SyncStationCommandHandler treats as an
            // emptied station and answers with an ApplyOut request.
            return rows.Select(s => new StationModel
            {
                Id = s.STATION_ID.GetValueOrDefault(),
                Warehouse = s.STATION_WAREHOUSE,
                Device = s.DEVICE_CODE,
                Isfull = s.STATION_ISFULL.GetValueOrDefault(),
            }).ToList();
        }

        public Task SyncStation(int id, bool isfull)
        {
            var now = DateTime.Now;
            return _database.From<T_IO_STATION>().Where(s => s.STATION_ID == id).Update(s => new T_IO_STATION { SYNC_ISFULL = isfull, SYNC_TIME = now });
        }

        public async Task<int> CreateOutput(int task, string warehouse, int function, string direction, int priority, string barcode, string original, string destination, string endWarehouse, DateTime timestamp, int @operator)
        {
            // The inserted key is cast to int as the new order's id. Both statuses start at
            // Waiting (0), so the order is not read back until the WCS writes one. For example,
            // CONTROL_STATUS 7 (Wcsgot) then differs from 0, and SyncOutputCommandHandler only
            // records it, pushing nothing to the task.
            return (int)await _database.Insert(new T_IO_CONTROL
            {
                MANAGE_ID = task,
                CONTROL_WAREHOUSE = warehouse,
                CONTROL_FUNCTION = function,
                CONTROL_DIRECTION = direction,
                CONTROL_PRIORITY = priority,
                STOCK_BARCODE = barcode,
                START_DEVICE_CODE = original,
                END_DEVICE_CODE = destination,
                END_WAREHOUSE_CODE = endWarehouse,
                CONTROL_OPERATOR = @operator,
                CONTROL_STATUS = (int)OutputState.Waiting,
                PRE_STATUS = (int)OutputState.Waiting,
                BEGIN_TIME = timestamp,
            });
        }

        public Task<int> DeleteOutput(int task)
        {
            // Every order of the task is removed and the count is returned; task 0 matches every
            // pass-move order.
            return _database.From<T_IO_CONTROL>().Where(c => c.MANAGE_ID == task).Delete();
        }

        public Task<int> SetOutputStatus(int task, int status)
        {
            // Writing both statuses keeps them equal, so a status such as 1009 is not scanned and
            // reported back to the task as a WCS failure.
            return _database.From<T_IO_CONTROL>().Where(c => c.MANAGE_ID == task).Update(c => new T_IO_CONTROL { CONTROL_STATUS = status, PRE_STATUS = status });
        }

        public Task<int> SetPriority(int task, int priority)
        {
            return _database.From<T_IO_CONTROL>().Where(c => c.MANAGE_ID == task).Update(c => new T_IO_CONTROL { CONTROL_PRIORITY = priority });
        }
    }
}
