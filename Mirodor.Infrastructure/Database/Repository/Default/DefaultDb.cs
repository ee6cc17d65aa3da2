/*
 * Runs SQL against MariaDB through MySqlConnector. Each public call opens its own MySqlConnection
 * through Open and builds a MySqlCommand through Command. Both are disposed before the call
 * returns, so no connection is shared between calls. Queries go through Read, which turns every
 * row into an object with a reader function from Materializer.Row. Insert builds its INSERT
 * statement from the entity's non-null properties.
 */
using System.Data.Common;
using System.Reflection;
using MySqlConnector;

namespace Mirodor.Infrastructure.Database.Repository.Default
{
    /// <summary>
    /// 默认数据库（MariaDB）：每条命令使用自己的连接，可同时执行多条命令
    /// </summary>
    public class DefaultDb : IDefaultDb
    {
        private readonly string _connectionString;

        public DefaultDb(string connectionString)
        {
            _connectionString = connectionString;
        }

        public ISchema<T> From<T>() => new Schema<T>(this);

        public ISchema<T1, T2> From<T1, T2>() => new Schema<T1, T2>(this);

        public async Task<IEnumerable<T>> SqlQuery<T>(string sql, IDictionary<string, object> parameters = null) =>
            await Read(sql, parameters, Materializer.Row<T>);

        /// <summary>
        /// Same as SqlQuery with no parameters.
        /// </summary>
        public async Task<IEnumerable<T>> Query<T>(string sql) => await Read(sql, null, Materializer.Row<T>);

        /// <summary>
        /// 插入非空属性，返回自增主键
        /// </summary>
        public async Task<long> Insert<T>(T entity)
        {
            // Every public readable property that is not an indexer is considered, and null values
            // are dropped. A non-nullable int such as T_API_RECORD.ID is still kept when it is 0.
            var values = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => (p.Name, Value: p.GetValue(entity)))
                .Where(v => v.Value != null).ToList();
            // Each kept value gets a parameter name from SqlTranslator.ParameterName. The table
            // name is the quoted type name, for example T_LED_LIST.
            var parameters = values.ToDictionary(v => SqlTranslator.ParameterName(), v => v.Value);
            var sql = $"INSERT INTO {SqlTranslator.Quote(typeof(T).Name)} ({string.Join(", ", values.Select(v => SqlTranslator.Quote(v.Name)))}) VALUES ({string.Join(", ", parameters.Keys)})";
            await using var connection = await Open();
            await using var command = Command(connection, sql, parameters);
            await command.ExecuteNonQueryAsync();
            // MySqlConnector's LastInsertedId is the auto-increment value generated by this
            // INSERT.
            return command.LastInsertedId;
        }

        public async Task<int> Execute(string sql, IDictionary<string, object> parameters = null)
        {
            await using var connection = await Open();
            await using var command = Command(connection, sql, parameters);
            return await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// 执行查询，按 reader 的列生成行读取器
        /// </summary>
        internal async Task<List<T>> Read<T>(string sql, IDictionary<string, object> parameters, Func<DbDataReader, Func<DbDataReader, T>> row)
        {
            await using var connection = await Open();
            await using var command = Command(connection, sql, parameters);
            await using var reader = await command.ExecuteReaderAsync();
            // row is called once, after the reader is open, so column names are resolved against
            // this result once and then reused for every row.
            var read = row(reader);
            var list = new List<T>();
            while (await reader.ReadAsync()) list.Add(read(reader));
            return list;
        }

        private async Task<MySqlConnection> Open()
        {
            var connection = new MySqlConnection(_connectionString);
            await connection.OpenAsync();
            return connection;
        }

        private static MySqlCommand Command(MySqlConnection connection, string sql, IDictionary<string, object> parameters)
        {
            var command = new MySqlCommand(sql, connection);
            if (parameters != null)
            {
                // Null values are sent as DBNull.Value. Keys are used as parameter names exactly
                // as given, so they must match the names in the SQL.
                foreach (var parameter in parameters) command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
            }
            return command;
        }
    }
}
