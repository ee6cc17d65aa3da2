/*
 * Contract implemented by WcsService: an instruction count and a sorted, paged list over the same
 * ten filters.
 */
using Mirodor.Application.Query.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Interfaces
{
    public interface IWcsService
    {
        /// <summary>
        /// status here is the parameter the implementation calls state; it filters on
        /// CONTROL_STATUS.
        /// </summary>
        Task<Int32> GetInstructionCount(String[] warehouse, String direction, Int32? function, String device, String barcode, Int32? status, DateTime? beginFrom, DateTime? beginTo, DateTime? endFrom, DateTime? endTo);

        Task<IEnumerable<Instruction>> GetInstructionList(String[] warehouse, String direction, Int32? function, String device, String barcode, Int32? status, DateTime? beginFrom, DateTime? beginTo, DateTime? endFrom, DateTime? endTo, String sort, Int32? offset, Int32? limit);
    }
}
