/*
 * Builds connection strings for the test SQL Server and creates a fresh company database per call.
 * CREATE DATABASE runs through master first; only then do the table and rows go in through the new
 * database's own connection. Field reads a non-public instance field by reflection.
 */
using System;
using System.Reflection;
using AlbeDex;

namespace Backend.Tests
{
    /// <summary>The SQL Server stand-in that tests/run.sh starts on this port.</summary>
    static class Server
    {
        public const string Address = "127.0.0.1,14330";

        public static string ConnectionString(string database)
        {
            return "Data Source=" + Address + ";Initial Catalog=" + database + ";User ID=sa;Password=%%%%%;";
        }

        /// <summary>A new company database holding table dbItems with two rows.</summary>
        public static string NewCompany(string prefix)
        {
            // Ticks make each name unique: for example, prefix Helpers gives Helpers followed by
            // the current tick count.
            string name = prefix + DateTime.Now.Ticks;
            NSCCommon.RunSqlNonQuery(ConnectionString("master"), "CREATE DATABASE [" + name + "]");
            NSCCommon.RunSqlNonQuery(ConnectionString(name), "CREATE TABLE dbItems (id int IDENTITY(1,1) PRIMARY KEY, name nvarchar(50))");
            NSCCommon.RunSqlNonQuery(ConnectionString(name), "INSERT INTO dbItems (name) VALUES (N'first'); INSERT INTO dbItems (name) VALUES (N'second')");
            return name;
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }
    }
}
