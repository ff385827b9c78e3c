// Stand-in for TShock's database helpers; not the real server. They do the real work on the
// connection they are given: tables are created or given their missing columns, and queries bind
// @0, @1, ... to their arguments.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;

namespace TShockAPI.DB
{
    public enum SqlType
    {
        Unknown,
        Sqlite,
        Mysql
    }

    public static class DbExt
    {
        public static SqlType GetSqlType(this IDbConnection db)
        {
            return db is MySqlConnection ? SqlType.Mysql
                : db is Mono.Data.Sqlite.SqliteConnection ? SqlType.Sqlite
                : SqlType.Unknown;
        }

        /// <summary>Runs a statement and returns the number of rows it changed.</summary>
        public static int Query(this IDbConnection db, string query, params object[] args)
        {
            using (var cmd = Command(db, query, args))
                return cmd.ExecuteNonQuery();
        }

        public static QueryResult QueryReader(this IDbConnection db, string query, params object[] args)
        {
            var cmd = Command(db, query, args);
            return new QueryResult(cmd, cmd.ExecuteReader());
        }

        static IDbCommand Command(IDbConnection db, string query, object[] args)
        {
            if (db.State != ConnectionState.Open)
                db.Open();
            var cmd = db.CreateCommand();
            cmd.CommandText = query;
            for (int i = 0; i < args.Length; i++)
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@" + i;
                p.Value = args[i];
                cmd.Parameters.Add(p);
            }
            return cmd;
        }
    }

    public class QueryResult : IDisposable
    {
        readonly IDbCommand command;
        readonly IDataReader reader;

        public QueryResult(IDbCommand command, IDataReader reader)
        {
            this.command = command;
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public T Get<T>(string column)
        {
            return (T)Convert.ChangeType(reader[column], typeof(T));
        }

        public void Dispose()
        {
            reader.Dispose();
            command.Dispose();
        }
    }

    /// <summary>
    /// Only these few column settings exist here; TShock's SqlColumn also offers settings such as
    /// NotNull and DefaultValue.
    /// </summary>
    public class SqlColumn
    {
        public string Name { get; }
        public MySqlDbType Type { get; }
        public bool Primary;
        public bool Unique;
        public int Length;
        public bool AutoIncrement;

        public SqlColumn(string name, MySqlDbType type)
        {
            Name = name;
            Type = type;
        }
    }

    public class SqlTable
    {
        public string Name { get; }
        public List<SqlColumn> Columns { get; }

        public SqlTable(string name, params SqlColumn[] columns)
        {
            Name = name;
            Columns = columns.ToList();
        }
    }

    /// <summary>The SQL that differs between database kinds.</summary>
    public interface IQueryBuilder
    {
        /// <summary>A query with the table name as @0, giving one row with a "name" per column.</summary>
        string ColumnNames { get; }

        /// <summary>The column's definition in CREATE TABLE or ADD COLUMN.</summary>
        string Column(SqlColumn column);
    }

    public class SqliteQueryCreator : IQueryBuilder
    {
        public string ColumnNames
        {
            get { return "SELECT name FROM pragma_table_info(@0)"; }
        }

        public string Column(SqlColumn c)
        {
            // SQLite only auto-increments an INTEGER PRIMARY KEY.
            if (c.AutoIncrement)
                return "`{0}` INTEGER PRIMARY KEY AUTOINCREMENT".SFormat(c.Name);
            // Every type but Int32 becomes TEXT in this stub; TShock's own SQLite creator maps
            // more column types, such as floating-point ones.
            return "`{0}` {1}{2}{3}".SFormat(c.Name, c.Type == MySqlDbType.Int32 ? "INTEGER" : "TEXT",
                c.Primary ? " PRIMARY KEY" : "", c.Unique && !c.Primary ? " UNIQUE" : "");
        }
    }

    public class MysqlQueryCreator : IQueryBuilder
    {
        public string ColumnNames
        {
            get { return "SELECT COLUMN_NAME AS name FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @0"; }
        }

        public string Column(SqlColumn c)
        {
            return "`{0}` {1}{2}{3}{4}".SFormat(c.Name, c.Type == MySqlDbType.Int32 ? "INT({0})".SFormat(c.Length) : "TEXT",
                c.AutoIncrement ? " AUTO_INCREMENT" : "", c.Primary ? " PRIMARY KEY" : "", c.Unique && !c.Primary ? " UNIQUE" : "");
        }
    }

    public class SqlTableCreator
    {
        readonly IDbConnection database;
        readonly IQueryBuilder creator;

        public SqlTableCreator(IDbConnection db, IQueryBuilder provider)
        {
            database = db;
            creator = provider;
        }

        /// <summary>Creates the table when it is absent, else adds the columns it lacks; rows are kept.</summary>
        public void EnsureTableStructure(SqlTable table)
        {
            var have = new List<string>();
            using (var columns = database.QueryReader(creator.ColumnNames, table.Name))
                while (columns.Read())
                    have.Add(columns.Get<string>("name"));
            if (have.Count == 0)
                database.Query("CREATE TABLE `{0}` ({1})".SFormat(table.Name, string.Join(", ", table.Columns.Select(creator.Column))));
            else
                foreach (var column in table.Columns.Where(c => !have.Contains(c.Name, StringComparer.OrdinalIgnoreCase)))
                    database.Query("ALTER TABLE `{0}` ADD COLUMN {1}".SFormat(table.Name, creator.Column(column)));
        }
    }
}
