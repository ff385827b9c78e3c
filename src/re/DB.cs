/*
 * Stores each player's points, keyed by player name, in a "Recovery" table inside TShock's
 * configured database. Connect picks MySQL or SQLite from TShock's storage type and makes sure the
 * table exists. It must run before any other method, because they all use the connection it sets.
 * Adduser creates a zero-point row, UpIntegral and DownIntegral change it, and QueryIntegral reads
 * it.
 */
using System;
using Terraria;
using Terraria.ID;
using TerrariaApi.Server;
using TShockAPI;
using TShockAPI.DB;
using System.Data;
using System.IO;
namespace re
{
    public static class DB
    {
        /// <summary>
        /// Assigned only in Connect and shared by every query method.
        /// </summary>
        static IDbConnection db;

        public static void Connect()
        {
            switch (TShock.Config.StorageType.ToLower())
            {
                case "mysql":
                    // A host written as "name:3307" uses port 3307; a bare host name falls back to
                    // 3306.
                    string[] host = TShock.Config.MySqlHost.Split(':');
                    db = new MySql.Data.MySqlClient.MySqlConnection()
                    {
                        ConnectionString = String.Format("Server={0}; Port={1}; Database={2}; Uid={3}; Pwd={4};",
                            host[0],
                            host.Length == 1 ? "3306" : host[1],
                            TShock.Config.MySqlDbName,
                            TShock.Config.MySqlUsername,
                            TShock.Config.MySqlPassword)
                    };
                    break;
                case "sqlite":
                    // The table is added to TShock's own tshock.sqlite file and does not get a
                    // separate database.
                    string path = Path.Combine(TShock.SavePath, "tshock.sqlite");
                    db = new Mono.Data.Sqlite.SqliteConnection(string.Format("uri=file://{0},Version=3", path));
                    break;
            }
            SqlTableCreator sqlcreator = new SqlTableCreator(db,
                db.GetSqlType() == SqlType.Sqlite
                ? (IQueryBuilder)new SqliteQueryCreator()
                : new MysqlQueryCreator());
            // Creates the table if it is missing, or aligns it with these columns: an
            // auto-increment ID, the user name and the point total.
            sqlcreator.EnsureTableStructure(new SqlTable("Recovery",
                         new SqlColumn("ID", MySql.Data.MySqlClient.MySqlDbType.Int32) { Primary = true, Unique = true, Length = 7, AutoIncrement = true },//自增ID
                new SqlColumn("User", MySql.Data.MySqlClient.MySqlDbType.Text) { Length = 6 },//账户
                         new SqlColumn("Integral", MySql.Data.MySqlClient.MySqlDbType.Int32) { Length = 255 }//积分
            ));
        }

        /// <summary>
        /// True as soon as at least one row has this user name.
        /// </summary>
        public static bool Queryuser(string user)
        {
            string sql = "SELECT * FROM Recovery WHERE User = @0;";
            using (QueryResult dr = db.QueryReader(sql, user))
                if (dr.Read())
                    return true;
                else
                    return false;
        }



        /// <summary>
        /// Returns the first matching row's total, or 0 when the user has no row.
        /// </summary>
        public static int QueryIntegral(string user)
        {
            string sql = "SELECT Integral FROM Recovery WHERE User = @0";
            using (QueryResult dr = db.QueryReader(sql, user))
            {
                if (dr.Read())
                {
                    return dr.Get<int>("Integral");
                }
                return 0;
            }
        }

        public static void Adduser(string user)
        {
            // The existence check keeps repeated recycling from inserting a second row for the
            // same name.
            if (!Queryuser(user))
            {
                string sql = "INSERT INTO Recovery (User,Integral) VALUES (@0,'0');";
                db.Query(sql, user);
            }
        }

        public static void UpIntegral(string user,int data)
        {
            // The amount is placed directly into the SQL text, while the name is passed as
            // parameter @0. A user with no row is left unchanged.
            string sql = string.Format("UPDATE Recovery SET Integral = Integral+{0} WHERE User = @0;", data);
            db.Query(sql, user);
        }

        public static void DownIntegral(string user, int data)
        {
            // No lower bound is applied here; Exchange checks the balance before calling this.
            string sql = string.Format("UPDATE Recovery SET Integral = Integral-{0} WHERE User = @0;", data);
            db.Query(sql, user);
        }
    }
}
