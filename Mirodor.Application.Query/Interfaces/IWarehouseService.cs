/*
 * Contract for warehouse layout queries as count/list pairs. It covers warehouses, areas by id
 * array and warehouse, and cells by area, type, in/out flags, name, state, laneway and tag.
 * Emergency stations are filtered by code, model and inout.
 */
using Mirodor.Application.Query.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Interfaces
{
    public interface IWarehouseService
    {
        Task<Int32> GetWarehouseCount();

        Task<IEnumerable<Warehouse>> GetWarehouseList(String sort, Int32? offset, Int32? limit);

        Task<Int32> GetAreaCount(Int32[] id, Int32? warehouse);

        Task<IEnumerable<Area>> GetAreaList(Int32[] id, Int32? warehouse, String sort, Int32? offset, Int32? limit);

        Task<Int32> GetCellCount(Int32[] area, String type, Boolean? @in, Boolean? @out, String name, String state,string? laneway,string? cellTag);

        Task<IEnumerable<Cell>> GetCellList(Int32[] area, String type, Boolean? @in, Boolean? @out, String name, String state, String sort, Int32? offset, Int32? limit, string? laneway, string? cellTag);

        Task<IEnumerable<EmergencyStation>> GetEmergencyList(string? stationCode, string? stationModel, string? inout);
        Task<int> GetEmergencyCount(string? stationCode, string? stationModel, string? inout);
    }
}
