using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// The server's list of databases and their files, kept in master.mdf (an SQLite file) of the data
    /// folder as the tables databases and master_files, which sys.databases and sys.master_files show.
    /// </summary>
    class Catalog
    {
        public readonly string DataFolder;
        public readonly string MasterFile;
        public readonly object Lock = new object();

        public Catalog(string dataFolder)
        {
            DataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            MasterFile = Path.Combine(dataFolder, "master.mdf");
            using (SqliteConnection c = Open(MasterFile))
            {
                Exec(c, "CREATE TABLE IF NOT EXISTS databases (database_id INTEGER PRIMARY KEY, name TEXT COLLATE NOCASE UNIQUE)");
                Exec(c, "CREATE TABLE IF NOT EXISTS master_files (database_id INTEGER, file_id INTEGER, type INTEGER, physical_name TEXT)");
                Exec(c, "INSERT OR IGNORE INTO databases VALUES (1, 'master')");
                Exec(c, "INSERT INTO master_files SELECT 1, 1, 0, ? WHERE NOT EXISTS (SELECT 1 FROM master_files WHERE database_id = 1)", MasterFile);
                InitDatabaseFile(c);
            }
        }

        public static SqliteConnection Open(string file)
        {
            SqliteConnection c = new SqliteConnection("Data Source=" + file + ";Version=3;Pooling=False");
            c.Open();
            Exec(c, "PRAGMA busy_timeout = 30000");
            return c;
        }

        /// <summary>Runs a statement; values are bound in order to its ? parameters.</summary>
        public static void Exec(SqliteConnection c, string sql, params object[] values)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, c))
            {
                foreach (object v in values) cmd.Parameters.Add(new SqliteParameter { Value = v });
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>The tables every database has for what SQLite keeps no place for: the T-SQL types of
        /// columns, and views, functions, procedures and constraints as their definitions.</summary>
        public static void InitDatabaseFile(SqliteConnection c)
        {
            Exec(c, "CREATE TABLE IF NOT EXISTS __columns (tbl TEXT COLLATE NOCASE, col TEXT COLLATE NOCASE, decl TEXT, identity INTEGER, computed INTEGER)");
            Exec(c, "CREATE TABLE IF NOT EXISTS __objects (name TEXT COLLATE NOCASE PRIMARY KEY, type TEXT, parent TEXT COLLATE NOCASE, definition TEXT)");
        }

        /// <summary>The data file of a database, or null when there is no such database.</summary>
        public string DataFile(string db)
        {
            using (SqliteConnection c = Open(MasterFile))
            using (SqliteCommand cmd = new SqliteCommand("SELECT physical_name FROM master_files f JOIN databases d ON d.database_id = f.database_id WHERE d.name = @n AND f.type = 0 ORDER BY file_id LIMIT 1", c))
            {
                cmd.Parameters.AddWithValue("@n", db);
                return cmd.ExecuteScalar() as string;
            }
        }

        /// <summary>Registers a database with its files, the data file first.</summary>
        public void Add(string db, IList<string> files)
        {
            lock (Lock)
                using (SqliteConnection c = Open(MasterFile))
                using (SqliteCommand cmd = new SqliteCommand("INSERT INTO databases (name) VALUES (@n)", c))
                {
                    cmd.Parameters.AddWithValue("@n", db);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "SELECT last_insert_rowid()";
                    long id = (long)cmd.ExecuteScalar();
                    for (int i = 0; i < files.Count; i++)
                    {
                        cmd.Parameters.Clear();
                        cmd.CommandText = "INSERT INTO master_files VALUES (@db, @id, @type, @file)";
                        cmd.Parameters.AddWithValue("@db", id);
                        cmd.Parameters.AddWithValue("@id", i + 1);
                        cmd.Parameters.AddWithValue("@type", i == 0 ? 0 : 1);
                        cmd.Parameters.AddWithValue("@file", files[i]);
                        cmd.ExecuteNonQuery();
                    }
                }
        }
    }
}
