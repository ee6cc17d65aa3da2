/*
 * Answers blacklist lookups for a caller address. It reads an in-memory dictionary rather than the
 * database and maps the stored entity to the Blacklist view model.
 */
using AutoMapper;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Application.Query.ViewModels;
using Mirodor.Infrastructure.Configuration;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Application.Query.Implements
{
    /// <summary>
    /// 入口查询服务实现
    /// </summary>
    public sealed class AppService : IAppService
    {
        /// <summary>
        /// Mapper
        /// </summary>
        private readonly IMapper _mapper;

        /// <summary>
        /// 数据库
        /// </summary>
        private readonly IDefaultDb _database;

        /// <summary>
        /// 构造
        /// </summary>
        public AppService(IMapper mapper, IDefaultDb database)
        {
            _mapper = mapper;
            _database = database;
        }

        /// <summary>
        /// 取得地址的黑名单，不在黑名单中时为null
        /// </summary>
        public Task<Blacklist> GetBlacklist(string address)
        {
            // 启动时由 LoadBlacklistCommand 载入的黑名单（仅启用的记录）
            Parameters.Blacklist.TryGetValue(address ?? string.Empty, out var entity);
            // A null address is looked up as an empty string. On a miss, TryGetValue leaves entity
            // null and that null is passed to the mapper. The lookup is synchronous, so the result
            // is wrapped in a completed task.
            return System.Threading.Tasks.Task.FromResult(_mapper.Map<Blacklist>(entity));
        }
    }
}
