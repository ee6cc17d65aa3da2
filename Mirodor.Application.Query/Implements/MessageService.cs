/*
 * Queries one user's messages from the V_SYS_MESSAGE view: a count, a paged list with the newest
 * first, and a single item. GetCount and GetList both build on GetMessageSchema, so any filter
 * change there affects both and keeps the total in step with the pages.
 */
using AutoMapper;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Application.Query.ViewModels;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Application.Query.Implements
{
    /// <summary>
    /// 用户消息查询服务实现
    /// </summary>
    public sealed class MessageService : IMessageService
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
        public MessageService(IMapper mapper, IDefaultDb database)
        {
            _mapper = mapper;
            _database = database;
        }

        /// <summary>
        /// 消息数量
        /// </summary>
        public async Task<int> GetCount(int userId, string? subject, string? source, DateTime? start, DateTime? end, bool? flag)
        {
            // Counts MESSAGE_LIST_ID over the filtered rows. The anonymous type gives the single
            // result row a named Count column.
            var count = await GetMessageSchema(userId, subject, source, start, end, flag).Single(m => new { Count = Function.Count(m.MESSAGE_LIST_ID) });
            return count.Count;
        }

        /// <summary>
        /// 消息列表，新的在前
        /// </summary>
        public async Task<IEnumerable<Message>> GetList(int userId, string? subject, string? source, DateTime? start, DateTime? end, bool? flag, int? offset, int? limit)
        {
            // MESSAGE_ID breaks ties between messages with the same time, so page boundaries stay
            // stable. offset and limit are passed through as given, nulls included.
            var entities = await GetMessageSchema(userId, subject, source, start, end, flag)
                .OrderBy(m => m.MESSAGE_TIME, SortOrder.Desc)
                .OrderBy(m => m.MESSAGE_ID, SortOrder.Desc)
                .Page(offset, limit)
                .Select();
            return _mapper.Map<IEnumerable<Message>>(entities);
        }

        /// <summary>
        /// 消息详情，不是该用户的消息时为null
        /// </summary>
        public async Task<Message> GetItem(int userId, int messageId)
        {
            // Filtering on USER_ID as well as MESSAGE_ID means a message id that belongs to
            // another user returns no row, and the mapper receives null.
            var entity = await _database.From<V_SYS_MESSAGE>()
                                        .Where(m => m.USER_ID == userId && m.MESSAGE_ID == messageId)
                                        .Single();
            return _mapper.Map<Message>(entity);
        }

        /// <summary>
        /// 用户消息Schema
        /// </summary>
        private ISchema<V_SYS_MESSAGE> GetMessageSchema(int userId, string? subject, string? source, DateTime? start, DateTime? end, bool? flag)
        {
            var schema = _database.From<V_SYS_MESSAGE>().Where(m => m.USER_ID == userId);

            // subject matches any part of MESSAGE_SUBJECT, not the whole text.
            if (subject is not null) schema = schema.Where(m => m.MESSAGE_SUBJECT.Contains(subject));
            // A null source adds no filter. A source that is not an integer is swallowed by the
            // catch and filters on 0, so "abc" matches MESSAGE_SOURCE 0.
            if (source is not null) { var from = 0; try { from = Convert.ToInt32(source); } catch { } schema = schema.Where(m => m.MESSAGE_SOURCE == from); }
            if (start.HasValue) schema = schema.Where(m => m.MESSAGE_TIME >= start.Value);
            // Adding one day makes the end date cover its whole day: an end at midnight of day D
            // admits messages up to and including midnight of day D+1.
            if (end.HasValue) schema = schema.Where(m => m.MESSAGE_TIME <= end.Value.AddDays(1));
            if (flag.HasValue) schema = schema.Where(m => m.READ_FLAG == flag.Value);

            return schema;
        }
    }
}
