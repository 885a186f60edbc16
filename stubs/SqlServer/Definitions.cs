/*
 * Carries out CREATE DATABASE, BACKUP, RESTORE, CREATE TABLE, CREATE INDEX and ALTER TABLE on
 * SQLite files. A database is an SQLite file listed in the catalog, and T-SQL column types and
 * named constraints are kept in the __columns and __objects tables beside SQLite's own schema.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>Databases, backups and the statements that define tables and other objects.</summary>
    partial class Engine
    {
        static List<string> FileNames(List<Token> t)
        {
            List<string> files = new List<string>();
            for (int i = 0; i + 2 < t.Count; i++)
                if (t[i].Is("FILENAME") && t[i + 1].IsSymbol("=")) files.Add(t[i + 2].Value);
            return files;
        }

        /// <summary>CREATE DATABASE [x] [ON (... FILENAME = '...') LOG ON (...)] [FOR ATTACH].</summary>
        void CreateDatabase(List<Token> t)
        {
            string name = t[2].Name;
            if (name.Equals("master", StringComparison.OrdinalIgnoreCase) || catalog.DataFile(name) != null)
                throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
            List<string> files = FileNames(t);
            bool attach = t.Any(x => x.Is("ATTACH"));
            if (files.Count == 0)
                files = new List<string> { Path.Combine(catalog.DataFolder, name + ".mdf"), Path.Combine(catalog.DataFolder, name + "_log.ldf") };
            if (attach)
            {
                // FOR ATTACH takes only a file with the SQLite header, where SQL Server expects
                // its own data file format.
                string data = files.FirstOrDefault(IsSqliteFile);
                if (data == null)
                    throw new SqlError(5120, "Unable to open the physical file \"" + files[0] + "\". The file is not a database file.");
                files.Remove(data);
                files.Insert(0, data);
            }
            else
            {
                foreach (string f in files)
                    if (File.Exists(f))
                        throw new SqlError(5170, "Cannot create file '" + f + "' because it already exists.");
                // The data file is an SQLite database and each further file is only a text
                // placeholder, unlike SQL Server's data and log file formats.
                using (SqliteConnection c = Catalog.Open(files[0]))
                    Catalog.InitDatabaseFile(c);
                for (int i = 1; i < files.Count; i++)
                    File.WriteAllText(files[i], "Transaction log of database " + name + " (SQL Server stand-in: SQLite keeps its own journal).\n");
            }
            catalog.Add(name, files);
        }

        static bool IsSqliteFile(string path)
        {
            if (!File.Exists(path)) return false;
            byte[] head = new byte[16];
            using (FileStream f = File.OpenRead(path))
                if (f.Read(head, 0, 16) < 16) return false;
            return Encoding.ASCII.GetString(head) == "SQLite format 3\0";
        }

        static string DiskPath(List<Token> t)
        {
            for (int i = 0; i + 2 < t.Count; i++)
                if (t[i].Is("DISK") && t[i + 1].IsSymbol("=")) return t[i + 2].Value;
            throw new SqlError(3206, "No entry in sysdevices for backup device. Update sysdevices and rerun statement.");
        }

        /// <summary>BACKUP DATABASE [x] TO DISK = N'path' WITH ... INIT: the file gets a copy of the database.</summary>
        void Backup(List<Token> t)
        {
            string file = DatabaseFile(t[2].Name);
            string path = DiskPath(t);
            try
            {
                // Options after WITH are not read: an existing file is always replaced, as with
                // INIT, where SQL Server without INIT appends a backup set, and the result is an
                // SQLite copy rather than SQL Server backup media.
                if (File.Exists(path)) File.Delete(path);
                using (SqliteConnection c = Catalog.Open(file))
                    Catalog.Exec(c, "VACUUM INTO ?", path);
            }
            catch (Exception e)
            {
                if (e is SqlError) throw;
                throw new SqlError(3201, "Cannot open backup device '" + path + "'. Operating system error: " + e.Message);
            }
        }

        /// <summary>RESTORE DATABASE [x] FROM DISK = N'path' WITH ... REPLACE: the database gets the backup's content.</summary>
        void Restore(List<Token> t)
        {
            string name = t[2].Name;
            string path = DiskPath(t);
            if (!File.Exists(path))
                throw new SqlError(3201, "Cannot open backup device '" + path + "'. Operating system error 2(The system cannot find the file specified.).");
            if (!IsSqliteFile(path))
                throw new SqlError(3241, "The media family on device '" + path + "' is incorrectly formed. SQL Server cannot process this media family.");
            // Options after WITH, REPLACE among them, are not read; a missing database is created
            // and an existing one is overwritten.
            if (catalog.DataFile(name) == null)
                CreateDatabase(Sql.Tokenize("CREATE DATABASE [" + name.Replace("]", "]]") + "]"));
            using (SqliteConnection c = Catalog.Open(DatabaseFile(name)))
            {
                Catalog.Exec(c, "ATTACH DATABASE ? AS bk", path);
                try
                {
                    List<string[]> main = Rows(c, "SELECT type, name FROM main.sqlite_master WHERE name NOT LIKE 'sqlite%' AND type IN ('table', 'view')");
                    List<string[]> copy = Rows(c, "SELECT type, name, sql FROM bk.sqlite_master WHERE name NOT LIKE 'sqlite%' AND sql IS NOT NULL ORDER BY CASE type WHEN 'table' THEN 0 WHEN 'index' THEN 1 ELSE 2 END");
                    if (!copy.Any(r => r[1] == "__columns"))
                        throw new SqlError(3241, "The media family on device '" + path + "' is incorrectly formed. SQL Server cannot process this media family.");
                    Catalog.Exec(c, "BEGIN IMMEDIATE");
                    foreach (string[] r in main) Catalog.Exec(c, "DROP " + r[0] + " main.\"" + r[1] + "\"");
                    foreach (string[] r in copy)
                    {
                        Catalog.Exec(c, r[2]);
                        if (r[0] == "table") Catalog.Exec(c, "INSERT INTO main.\"" + r[1] + "\" SELECT * FROM bk.\"" + r[1] + "\"");
                    }
                    Catalog.Exec(c, "COMMIT");
                }
                catch (SqliteException e)
                {
                    try { Catalog.Exec(c, "ROLLBACK"); } catch (SqliteException) { }
                    throw new SqlError(3013, "RESTORE DATABASE is terminating abnormally. " + e.Message);
                }
                finally
                {
                    Catalog.Exec(c, "DETACH DATABASE bk");
                }
            }
        }

        static List<string[]> Rows(SqliteConnection c, string sql)
        {
            List<string[]> rows = new List<string[]>();
            using (SqliteCommand cmd = new SqliteCommand(sql, c))
            using (SqliteDataReader r = cmd.ExecuteReader())
                while (r.Read())
                {
                    string[] row = new string[r.FieldCount];
                    for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i));
                    rows.Add(row);
                }
            return rows;
        }

        void Exec(string sql, params object[] values)
        {
            try
            {
                using (SqliteCommand cmd = Command(sql, values))
                    cmd.ExecuteNonQuery();
            }
            catch (SqliteException e)
            {
                throw Translated(e, sql);
            }
        }

        /// <summary>The parts of a parenthesized list, split at its top-level commas.</summary>
        static List<List<Token>> Items(List<Token> t, int open, out int close)
        {
            close = Closing(t, open);
            return Arguments(t, open + 1, close);
        }

        /// <summary>CREATE TABLE: the T-SQL types are kept in __columns, an identity column becomes
        /// SQLite's rowid, text columns compare without case as SQL Server's default collation does.</summary>
        void CreateTable(List<Token> t)
        {
            int i = 2;
            string table = DottedName(t, ref i);
            string tableName = t[i].Name;
            int open = i + 1;
            int close;
            List<List<Token>> items = Items(t, open, out close);
            List<string> defs = new List<string>();
            List<string[]> columns = new List<string[]>();
            string identity = null;
            foreach (List<Token> item in items)
                if (item.Count > 1 && !IsConstraint(item) && item.Any(x => x.Is("IDENTITY")))
                    identity = item[0].Name;
            foreach (List<Token> item in items)
            {
                if (item.Count == 0) continue;
                if (IsConstraint(item))
                {
                    string c = TableConstraint(tableName, item, identity);
                    if (c != null) defs.Add(c);
                    continue;
                }
                string[] meta;
                defs.Add(ColumnDefinition(item, identity, out meta));
                columns.Add(meta);
            }
            Exec("CREATE TABLE " + table + " (" + string.Join(", ", defs) + ")");
            foreach (string[] c in columns)
                Exec("INSERT INTO __columns VALUES (?, ?, ?, ?, ?)", tableName, c[0], c[1], c[2], c[3]);
        }

        /// <summary>One column of CREATE TABLE or ALTER TABLE ADD in SQLite's terms; meta gets its name,
        /// T-SQL type, identity and computed flags for __columns.</summary>
        string ColumnDefinition(List<Token> item, string identity, out string[] meta)
        {
            string name = item[0].Name;
            StringBuilder def = new StringBuilder("\"" + name.Replace("\"", "\"\"") + "\" ");
            if (item.Count > 2 && item[1].Is("AS"))
            {
                def.Append("AS (" + Translate(item.Skip(2).Where(x => !x.Is("PERSISTED")).ToList()) + ")");
                meta = new[] { name, "", "0", "1" };
                return def.ToString();
            }
            int k = 1;
            string decl = item[k++].Name;
            if (k < item.Count && item[k].IsSymbol("("))
            {
                int end = Closing(item, k);
                decl += "(" + string.Join("", item.Skip(k + 1).Take(end - k - 1).Select(x => x.Text)) + ")";
                k = end + 1;
            }
            Column type = Column.FromDecl(name, decl);
            bool isIdentity = name == identity;
            def.Append(isIdentity ? "INTEGER PRIMARY KEY" : SqliteDecl(decl));
            for (; k < item.Count; k++)
            {
                Token x = item[k];
                // IDENTITY(seed, increment) is skipped: values come from SQLite's rowid, so a seed
                // or increment other than 1 is not honored as it is in SQL Server.
                if (x.Is("IDENTITY") && k + 1 < item.Count && item[k + 1].IsSymbol("(")) k = Closing(item, k + 1);
                else if (x.Is("NOT") && k + 1 < item.Count && item[k + 1].Is("NULL")) { def.Append(" NOT NULL"); k++; }
                else if (x.Is("DEFAULT"))
                {
                    int end = k + 1;
                    if (item[end].IsSymbol("(")) end = Closing(item, end);
                    def.Append(" DEFAULT (" + Translate(item.GetRange(k + 1, end - k)) + ")");
                    k = end;
                }
                else if (x.Is("PRIMARY") && !isIdentity) { def.Append(" PRIMARY KEY"); k++; }
                else if (x.Is("UNIQUE")) def.Append(" UNIQUE");
                else if (x.Is("COLLATE")) k++;
                else if (x.Is("CONSTRAINT")) k++;
            }
            if (type.Kind == 's') def.Append(" COLLATE NOCASE");
            meta = new[] { name, decl, isIdentity ? "1" : "0", "0" };
            return def.ToString();
        }

        /// <summary>A declared type as SQLite takes it: no spaces, no (max).</summary>
        static string SqliteDecl(string decl)
        {
            return System.Text.RegularExpressions.Regex.Replace(decl.Replace(" ", ""), @"\(max\)", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        /// <summary>Gives a column a default: SQLite cannot alter one, so its table's definition is rewritten.</summary>
        void SetDefault(string table, string column, List<Token> value)
        {
            string sql = Scalar("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = ? COLLATE NOCASE", table) as string;
            if (sql == null) throw new SqlError(4902, "Cannot find the object \"" + table + "\" because it does not exist or you do not have permissions.");
            string decl = Scalar("SELECT decl FROM __columns WHERE tbl = ? AND col = ?", table, column) as string ?? "";
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(sql, "\"" + System.Text.RegularExpressions.Regex.Escape(column) + "\" (INTEGER PRIMARY KEY|" + System.Text.RegularExpressions.Regex.Escape(SqliteDecl(decl)) + ")", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!m.Success) throw new SqlError(1752, "Column '" + column + "' in table '" + table + "' is invalid for creating a default constraint.");
            sql = sql.Insert(m.Index + m.Length, " DEFAULT (" + Translate(value) + ")");
            long version = Convert.ToInt64(Scalar("PRAGMA schema_version"));
            Exec("PRAGMA writable_schema = ON");
            try
            {
                Exec("UPDATE sqlite_master SET sql = ? WHERE type = 'table' AND name = ? COLLATE NOCASE", sql, table);
                Exec("PRAGMA schema_version = " + (version + 1));
            }
            finally
            {
                Exec("PRAGMA writable_schema = OFF");
            }
        }

        static bool IsConstraint(List<Token> item)
        {
            return item[0].Is("CONSTRAINT") || item[0].Is("PRIMARY") || item[0].Is("UNIQUE") || item[0].Is("FOREIGN") || item[0].Is("CHECK");
        }

        /// <summary>PRIMARY KEY and UNIQUE become SQLite's (a primary key on the identity column is its rowid
        /// already); the others are kept as definitions.</summary>
        string TableConstraint(string table, List<Token> item, string identity)
        {
            int k = 0;
            string name = null;
            if (item[0].Is("CONSTRAINT")) { name = item[1].Name; k = 2; }
            bool primary = item[k].Is("PRIMARY");
            if (primary || item[k].Is("UNIQUE"))
            {
                int open = item.FindIndex(k, x => x.IsSymbol("("));
                List<string> cols = Arguments(item, open + 1, Closing(item, open)).Select(c => "\"" + c[0].Name + "\"").ToList();
                Keep(name, primary ? "PK" : "UQ", table, Sql.Join(item));
                if (primary && identity != null && cols.Count == 1 && cols[0] == "\"" + identity + "\"") return null;
                return (primary && identity == null ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", cols) + ")";
            }
            // FOREIGN KEY and CHECK constraints are only recorded, and only when named; they are
            // never enforced, unlike in SQL Server.
            Keep(name, item[k].Is("FOREIGN") ? "F" : "C", table, Sql.Join(item));
            return null;
        }

        void Keep(string name, string type, string parent, string definition)
        {
            if (name == null) return;
            Exec("INSERT OR REPLACE INTO __objects VALUES (?, ?, ?, ?)", name, type, parent ?? "", definition);
        }

        /// <summary>CREATE [UNIQUE] [NON]CLUSTERED INDEX name ON table (columns) [WITH (...)] [ON [PRIMARY]].</summary>
        void CreateIndex(List<Token> t)
        {
            int on = t.FindIndex(x => x.Is("ON"));
            int open = t.FindIndex(on, x => x.IsSymbol("("));
            if (on < 0 || open < 0) throw new SqlError(102, "Incorrect syntax near '" + Sql.Join(t.Take(3)) + "'.");
            string name = t[on - 1].Name;
            int i = on + 1;
            string table = DottedName(t, ref i);
            // Only column names and DESC are read; CLUSTERED, INCLUDE and WITH options have no
            // effect.
            List<string> cols = Arguments(t, open + 1, Closing(t, open)).Select(c => "\"" + c[0].Name + "\"" + (c.Count > 1 && c[1].Is("DESC") ? " DESC" : "")).ToList();
            bool unique = t.Take(on).Any(x => x.Is("UNIQUE"));
            Exec("CREATE " + (unique ? "UNIQUE " : "") + "INDEX \"" + name.Replace("\"", "\"\"") + "\" ON " + table + " (" + string.Join(", ", cols) + ")");
        }

        /// <summary>ALTER TABLE: ADD columns, constraints kept as definitions, CHECK / NOCHECK accepted.</summary>
        void AlterTable(List<Token> t)
        {
            int i = 2;
            string table = DottedName(t, ref i);
            string tableName = t[i].Name;
            int add = t.FindIndex(x => x.Is("ADD"));
            // An ALTER TABLE without ADD, such as ALTER COLUMN or DROP, does nothing here, where
            // SQL Server would change the table.
            if (add < 0) return;
            List<Token> rest = t.Skip(add + 1).ToList();
            int k = rest.Count > 0 && rest[0].Is("CONSTRAINT") ? 2 : 0;
            if (rest.Count > k && rest[k].Is("DEFAULT"))
            {
                int forAt = rest.FindLastIndex(x => x.Is("FOR"));
                string column = rest[forAt + 1].Name;
                SetDefault(tableName, column, rest.GetRange(k + 1, forAt - k - 1));
                Keep(k == 2 ? rest[1].Name : "DF_" + tableName + "_" + column, "D", tableName, Sql.Join(rest));
                return;
            }
            if (rest.Count > 0 && IsConstraint(rest))
            {
                // The returned definition is discarded, so a PRIMARY KEY or UNIQUE added this way
                // is recorded but not enforced.
                TableConstraint(tableName, rest, null);
                return;
            }
            foreach (List<Token> col in Arguments(rest, 0, rest.Count))
            {
                if (col.Count < 2) continue;
                string[] meta;
                Exec("ALTER TABLE " + table + " ADD COLUMN " + ColumnDefinition(col, null, out meta));
                Exec("INSERT INTO __columns VALUES (?, ?, ?, 0, ?)", tableName, meta[0], meta[1], meta[3]);
            }
        }
    }
}
