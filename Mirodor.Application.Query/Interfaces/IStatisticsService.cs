/*
 * Contract for statistics queries that return untyped Objects: by optional area, by an ip string,
 * and stock and pallet figures each switched by a bQC flag.
 */
using Mirodor.Application.Query.ViewModels;
using System;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Interfaces
{
    public interface IStatisticsService
    {
        Task<Object> GetTvStatistics(Int32? area);

        Task<Object> GetTVLedInfo(String ip);

        Task<Object> StockStatistics(Boolean bQC);

        Task<Object> StockPalletStatistics(Boolean bQC);
    }
}
