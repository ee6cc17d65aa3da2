/*
 * Answers read-only queries over instruction rows from the V_IO_CONTROL view, as a total count and
 * as a sorted, paged list. Both public methods pass the same ten filter arguments to
 * GetInstructionSchema. That method starts from the database and adds one Where clause per
 * supplied argument. As a result, a count and a page built from the same arguments cover the same
 * rows. The list path then sorts, pages and runs the query, and maps the entities to Instruction
 * view models with AutoMapper.
 */
using AutoMapper;
using Mirodor.Application.Query.Extensions;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Application.Query.ViewModels;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;
using Order = Mirodor.Infrastructure.Database.SortOrder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Implements
{
    public sealed class WcsService : IWcsService
    {
        #region Fields

        /// <summary>
        /// Used twice on the list path: by the Sort extension while the query is built, and
        /// afterwards to map the fetched entities to Instruction.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Source of every query; each GetInstructionSchema call starts from its
        /// From&lt;V_IO_CONTROL&gt;().
        /// </summary>
        private readonly IDefaultDb _database;

        #endregion

        #region Constructors

        /// <summary>
        /// Both dependencies are stored as given and shared by every query this instance runs.
        /// </summary>
        public WcsService(IMapper mapper, IDefaultDb database)
        {
            _mapper = mapper;
            _database = database;
        }

        #endregion

        #region Methods

        public async Task<Int32> GetInstructionCount(String[] warehouse, String direction, Int32? function, String device, String barcode, Int32? state, DateTime? beginFrom, DateTime? beginTo, DateTime? endFrom, DateTime? endTo)
        {
            // Runs the filtered query as one aggregate row whose Count comes from Function.Count
            // over CONTROL_ID, and returns that value. No sort or paging is applied, so the result
            // is the total for the filters, not the size of one page.
            return (await GetInstructionSchema(warehouse, direction, function, device, barcode, state, beginFrom, beginTo, endFrom, endTo).Single(c => new
            {
                Count = Function.Count(c.CONTROL_ID)
            })).Count;
        }

        public async Task<IEnumerable<Instruction>> GetInstructionList(String[] warehouse, String direction, Int32? function, String device, String barcode, Int32? state, DateTime? beginFrom, DateTime? beginTo, DateTime? endFrom, DateTime? endTo, String sort, Int32? offset, Int32? limit)
        {           
            // The caller's sort string goes through the Sort extension with the mapper first, then
            // BEGIN_TIME descending is added. Page applies offset and limit after ordering, so
            // pages follow a stable order. Select executes the query.
            var entities = await GetInstructionSchema(warehouse, direction, function, device, barcode, state, beginFrom, beginTo, endFrom, endTo).Sort<Infrastructure.Database.Repository.Default.Entities.V_IO_CONTROL, Instruction>(sort, _mapper).OrderBy(c => c.BEGIN_TIME, Order.Desc).Page(offset, limit).Select();
            
            // An empty result maps to an empty sequence of Instruction.
            return _mapper.Map<IEnumerable<Instruction>>(entities);
        }

        #endregion

        #region Support
        /// <summary>
        /// Null arguments, and nullable ones with no value, add no condition, so a call with every
        /// filter null selects all rows.
        /// </summary>
        private ISchema<Infrastructure.Database.Repository.Default.Entities.V_IO_CONTROL> GetInstructionSchema(String[] warehouse, String direction, Int32? function, String device, String barcode, Int32? state, DateTime? beginFrom, DateTime? beginTo, DateTime? endFrom, DateTime? endTo)
        {
            var schema = _database.From<Infrastructure.Database.Repository.Default.Entities.V_IO_CONTROL>();
            // Any non-null array adds this filter, even an empty one; CONTROL_WAREHOUSE must equal
            // one of its entries.
            if (warehouse != null) { schema = schema.Where(c => warehouse.Contains(c.CONTROL_WAREHOUSE)); }
            // Direction, function and state compare for exact equality.
            if (direction != null) { schema = schema.Where(c => c.CONTROL_DIRECTION == direction); }
            if (function.HasValue) { schema = schema.Where(c => c.CONTROL_FUNCTION == function.Value); }
            // Device and barcode match as substrings of CONTROL_DEVICE and STOCK_BARCODE, not as
            // whole values.
            if (device != null) { schema = schema.Where(c => c.CONTROL_DEVICE.Contains(device)); }
            if (barcode != null) { schema = schema.Where(c => c.STOCK_BARCODE.Contains(barcode)); }
            if (state.HasValue) { schema = schema.Where(c => c.CONTROL_STATUS == state.Value); }
            if (beginFrom.HasValue) { schema = schema.Where(c => c.BEGIN_TIME >= beginFrom.Value); }
            // The upper bound is one day past beginTo. A beginTo at midnight of day D admits rows
            // up to midnight of day D+1, so all of day D is included. A beginTo carrying a time of
            // day reaches that same time on the next day.
            if (beginTo.HasValue) { schema = schema.Where(c => c.BEGIN_TIME <= beginTo.Value.AddDays(1)); }
            if (endFrom.HasValue) { schema = schema.Where(c => c.END_TIME >= endFrom.Value); }
            // Same one-day widening as beginTo, applied to END_TIME.
            if (endTo.HasValue) { schema = schema.Where(c => c.END_TIME <= endTo.Value.AddDays(1)); }         

            // Returned unexecuted; the callers add the count projection, or the sort and paging,
            // before running it.
            return schema;
        }
        #endregion
    }
}
