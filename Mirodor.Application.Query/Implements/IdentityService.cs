/*
 * Reads a user together with their role ids, and the menus that a user's roles grant, from the
 * default database, mapping each entity to its view model. GetUser runs two queries, one for the
 * user row and one for its role links. GetMenu chains a role query and a menu-link query into the
 * filter of a single awaited menu query.
 */
using AutoMapper;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Application.Query.ViewModels;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Application.Query.Implements
{
    /// <summary>
    /// 用户与菜单查询服务实现
    /// </summary>
    public sealed class IdentityService : IIdentityService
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
        public IdentityService(IMapper mapper, IDefaultDb database)
        {
            _mapper = mapper;
            _database = database;
        }

        /// <summary>
        /// 用户详情（含角色），不存在或已停用时为null
        /// </summary>
        public async Task<User> GetUser(int id)
        {
            var entity = await _database.From<T_SYS_USER>()
                                        .Where(u => u.USER_ID == id && u.USER_FLAG == true)
                                        .Single();
            // A missing user and a disabled one, whose USER_FLAG is not true, both end here, so a
            // caller cannot tell them apart.
            if (entity is null) return null;

            var user = _mapper.Map<User>(entity);
            // Role holds only ROLE_ID values. A user with no role links gets an empty list, not
            // null.
            user.Role = (await _database.From<T_SYS_USER_ROLE>().Where(r => r.USER_ID == id).Select()).Select(r => r.ROLE_ID).ToList();

            return user;
        }

        /// <summary>
        /// 用户的角色可用的菜单
        /// </summary>
        public async Task<IEnumerable<Menu>> GetMenu(int id)
        {
            // The roles and menus queries are not awaited here. They are used only inside the
            // Contains filters that follow.
            var roles = _database.From<T_SYS_USER_ROLE>().Where(r => r.USER_ID == id).Query(r => r.ROLE_ID);
            var menus = _database.From<T_SYS_ROLE_MENU>().Where(m => roles.Contains(m.ROLE_ID)).Query(m => m.MENU_ID);

            // Only enabled menus are returned, ordered by MENU_ORDER and then by MENU_ID. A user
            // with no roles matches no menus.
            var entities = await _database.From<T_SYS_MENU>()
                                          .Where(m => m.MENU_FLAG == true && menus.Contains(m.MENU_ID))
                                          .OrderBy(m => m.MENU_ORDER)
                                          .OrderBy(m => m.MENU_ID)
                                          .Select();

            return _mapper.Map<IEnumerable<Menu>>(entities);
        }
    }
}
