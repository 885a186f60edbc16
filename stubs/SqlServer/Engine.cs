/*
 * Runs T-SQL batches for one session on SQLite. Execute tokenizes and parses a batch, and Run
 * either sends each statement to a handler or rewrites it with Translate and runs it through
 * Query, which maps result columns back to T-SQL types by way of the __columns table. The current
 * database is one SQLite connection with the master file attached as sysdb. That connection's
 * single transaction and the session's variables are shared by every command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    class ResultSet
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>What one statement gives back: a result set, or the count of rows it touched.</summary>
    class Result
    {
        public ResultSet Set;
        public long Count = -1;
        public int Command;
    }

    /// <summary>
    /// One session's use of the databases: the current database as an SQLite connection, its
    /// transaction and variables, and the running of T-SQL batches on it.
    /// </summary>
    partial class Engine
    {
        readonly Catalog catalog;
        SqliteConnection conn;
        SqliteTransaction transaction;
        public string Database;
        public Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        string source;

        public Engine(Catalog catalog)
        {
            this.catalog = catalog;
        }

        public bool InTransaction { get { return transaction != null; } }

        string Sys { get { return Database.Equals("master", StringComparison.OrdinalIgnoreCase) ? "main." : "sysdb."; } }

        public void Use(string name)
        {
            string file = DatabaseFile(name);
            if (transaction != null) Rollback();
            Close();
            conn = Catalog.Open(file);
            if (file != catalog.MasterFile)
                Catalog.Exec(conn, "ATTACH DATABASE ? AS sysdb", catalog.MasterFile);
            Database = name.Equals("master", StringComparison.OrdinalIgnoreCase) ? "master" : name;
        }

        public void Close()
        {
            if (conn != null) conn.Dispose();
            conn = null;
        }

        public void Begin()
        {
            // Transactions do not nest: a second BEGIN is ignored and one COMMIT ends the
            // transaction, where SQL Server counts nesting in @@TRANCOUNT.
            if (transaction == null) transaction = conn.BeginTransaction();
        }

        public void Commit()
        {
            if (transaction != null) transaction.Commit();
            transaction = null;
        }

        public void Rollback()
        {
            if (transaction != null) transaction.Rollback();
            transaction = null;
        }

        /// <summary>Runs a batch; an error stops it and is thrown as SqlError.</summary>
        public List<Result> Execute(string sql)
        {
            List<Result> results = new List<Result>();
            string saved = source;
            source = sql;
            try
            {
                foreach (Statement st in Sql.Parse(Sql.Tokenize(sql)))
                    Run(st, results);
            }
            finally
            {
                source = saved;
            }
            return results;
        }

        void Run(Statement st, List<Result> results)
        {
            if (st == null) return;
            if (st.Block != null)
            {
                foreach (Statement s in st.Block) Run(s, results);
                return;
            }
            if (st.Condition != null)
            {
                Run(Condition(st.Condition) ? st.Then : st.Else, results);
                return;
            }
            List<Token> t = st.Tokens;
            string second = t.Count > 1 ? t[1].Value : "";
            switch (st.Keyword)
            {
                case "USE": Use(t[1].Name); return;
                case "SET": SetStatement(t); return;
                // PRINT and GRANT are accepted and do nothing.
                case "PRINT": case "GRANT": return;
                case "BEGIN": Begin(); return;
                case "COMMIT": Commit(); return;
                case "ROLLBACK": Rollback(); return;
                case "BACKUP": Backup(t); return;
                case "RESTORE": Restore(t); return;
                case "EXEC": case "EXECUTE": ExecProcedure(t, results); return;
                case "UPDATETEXT": UpdateText(t); return;
                case "CREATE":
                    if (second == "DATABASE") { CreateDatabase(t); return; }
                    if (second == "TABLE") { CreateTable(t); return; }
                    if (second == "VIEW" || second == "FUNCTION" || second == "PROCEDURE" || second == "PROC") { CreateObject(st); return; }
                    CreateIndex(t);
                    return;
                case "ALTER":
                    // ALTER DATABASE only checks that the database exists; its options are not
                    // applied.
                    if (second == "DATABASE") { DatabaseFile(Name(t, 2)); return; }
                    if (second == "TABLE") { AlterTable(t); return; }
                    break;
            }
            if (st.Keyword == "SELECT" && t.Count > 2 && t[1].Kind == TokenKind.Variable && t[2].IsSymbol("="))
            {
                SelectIntoVariables(t);
                return;
            }
            if (st.Keyword == "INSERT") RefuseRepeatedColumns(t);
            results.Add(Query(Translate(t), st.Keyword));
        }

        /// <summary>SQL Server refuses an INSERT whose column list names a column twice (SQLite would take it).</summary>
        static void RefuseRepeatedColumns(List<Token> t)
        {
            int open = t.FindIndex(x => x.IsSymbol("("));
            if (open < 0 || t.Take(open).Any(x => x.Is("VALUES") || x.Is("SELECT"))) return;
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int k = open + 1; k < t.Count && !t[k].IsSymbol(")"); k++)
                if (t[k].IsName && !seen.Add(t[k].Name))
                    throw new SqlError(264, "The column name '" + t[k].Name + "' is specified more than once in the column list of an INSERT.");
        }

        static string Name(List<Token> t, int i)
        {
            return i < t.Count ? t[i].Name : "";
        }

        string DatabaseFile(string db)
        {
            string file = db.Equals("master", StringComparison.OrdinalIgnoreCase) ? catalog.MasterFile : catalog.DataFile(db);
            if (file == null)
                throw new SqlError(911, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
            return file;
        }

        bool Condition(List<Token> cond)
        {
            object o = Scalar("SELECT CASE WHEN " + Translate(cond) + " THEN 1 ELSE 0 END");
            return Convert.ToInt64(o) == 1;
        }

        void SetStatement(List<Token> t)
        {
            if (t.Count > 2 && t[1].Kind == TokenKind.Variable && t[2].IsSymbol("="))
                Vars[t[1].Value] = Scalar("SELECT " + Translate(t.Skip(3).ToList()));
        }

        void SelectIntoVariables(List<Token> t)
        {
            List<string> names = new List<string>();
            List<Token> rewritten = new List<Token> { t[0] };
            int i = 1, level = 0;
            bool expectVariable = true;
            for (; i < t.Count; i++)
            {
                Token x = t[i];
                if (level == 0 && x.Is("FROM")) break;
                if (x.IsSymbol("(")) level++;
                if (x.IsSymbol(")")) level--;
                if (expectVariable && x.Kind == TokenKind.Variable && i + 1 < t.Count && t[i + 1].IsSymbol("="))
                {
                    names.Add(x.Value);
                    i++;
                    expectVariable = false;
                    continue;
                }
                if (level == 0 && x.IsSymbol(",")) expectVariable = true;
                rewritten.Add(x);
            }
            rewritten.AddRange(t.Skip(i));
            Result r = Query(Translate(rewritten), "SELECT");
            foreach (object[] row in r.Set.Rows)
                for (int k = 0; k < names.Count; k++)
                    Vars[names[k]] = row[k];
        }

        object Scalar(string sql, params object[] values)
        {
            Result r = Query(sql, "SELECT", values);
            return r.Set != null && r.Set.Rows.Count > 0 ? r.Set.Rows[0][0] : null;
        }

        /// <summary>A command on the current database: the variables it names are bound by name, values in
        /// order to its ? parameters.</summary>
        SqliteCommand Command(string sql, object[] values)
        {
            SqliteCommand cmd = new SqliteCommand(sql, conn, transaction);
            foreach (KeyValuePair<string, object> v in Vars)
                if (sql.IndexOf(v.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                    cmd.Parameters.AddWithValue(v.Key, Bindable(v.Value));
            foreach (object v in values) cmd.Parameters.Add(new SqliteParameter { Value = v });
            return cmd;
        }

        static object Bindable(object v)
        {
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (v is bool) return (bool)v ? 1L : 0L;
            // A decimal is bound as a double, so digits beyond double precision are lost, unlike
            // SQL Server's exact decimal.
            if (v is decimal) return (double)(decimal)v;
            return v ?? DBNull.Value;
        }

        /// <summary>Runs translated SQL on SQLite: a result set with T-SQL column types, or a row count.</summary>
        public Result Query(string sql, string keyword, params object[] parameters)
        {
            Result result = new Result();
            result.Command = keyword == "INSERT" ? 0xC3 : keyword == "UPDATE" ? 0xC5 : keyword == "DELETE" ? 0xC4 : keyword == "SELECT" ? 0xC1 : 0;
            try
            {
                using (SqliteCommand cmd = Command(sql, parameters))
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    if (r.FieldCount == 0)
                    {
                        result.Count = r.RecordsAffected;
                        return result;
                    }
                    ResultSet set = new ResultSet();
                    DataTable schema = r.GetSchemaTable();
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        DataRow row = schema.Rows[i];
                        set.Columns.Add(ColumnOf(r.GetName(i), row["BaseTableName"] as string, row["BaseColumnName"] as string, r.GetDataTypeName(i)));
                    }
                    while (r.Read())
                    {
                        object[] values = new object[r.FieldCount];
                        for (int i = 0; i < values.Length; i++)
                        {
                            try { values[i] = r.GetValue(i); }
                            catch (FormatException) { values[i] = r.GetString(i); }
                        }
                        set.Rows.Add(values);
                    }
                    for (int i = 0; i < set.Columns.Count; i++)
                        if (set.Columns[i] == null || set.Columns[i].Decl == null)
                        {
                            object first = set.Rows.Select(v => v[i]).FirstOrDefault(v => v != null && !(v is DBNull));
                            bool computed = set.Columns[i] != null;
                            set.Columns[i] = Column.FromValue(r.GetName(i), first);
                            set.Columns[i].Computed = computed;
                            if (set.Columns[i].Kind == 's' && set.Rows.Any(v => v[i] is string && ((string)v[i]).Length > 4000))
                                set.Columns[i].Size = -1;
                        }
                    result.Set = set;
                    result.Count = set.Rows.Count;
                    return result;
                }
            }
            catch (SqliteException e)
            {
                throw Translated(e, sql);
            }
        }

        static SqlError Translated(SqliteException e, string sql)
        {
            string m = e.Message;
            Match x = Regex.Match(m, @"no such table: (?:\w+\.)?(\S+)");
            if (x.Success) return new SqlError(208, "Invalid object name '" + x.Groups[1].Value + "'.");
            x = Regex.Match(m, @"no such column: (\S+)");
            if (x.Success) return new SqlError(207, "Invalid column name '" + x.Groups[1].Value + "'.");
            if (m.Contains("UNIQUE constraint failed"))
                return new SqlError(2627, "Violation of UNIQUE KEY constraint. Cannot insert duplicate key. (" + m.Trim() + ")", 14);
            if (m.Contains("NOT NULL constraint failed"))
                return new SqlError(515, "Cannot insert the value NULL into a column. (" + m.Trim() + ")");
            // Any other SQLite error is reported as number 102, which SQL Server uses for syntax
            // errors, whatever its cause.
            return new SqlError(102, m.Trim().Replace("\r\n", " ") + " [" + sql + "]", 15);
        }

        Column ColumnOf(string name, string table, string column, string sqliteDecl)
        {
            if (!string.IsNullOrEmpty(table) && !string.IsNullOrEmpty(column))
                using (SqliteCommand cmd = new SqliteCommand("SELECT decl, identity, computed FROM __columns WHERE tbl = @t AND col = @c", conn, transaction))
                {
                    cmd.Parameters.AddWithValue("@t", table);
                    cmd.Parameters.AddWithValue("@c", column);
                    try
                    {
                        using (SqliteDataReader r = cmd.ExecuteReader())
                            if (r.Read())
                            {
                                // A computed column's type is not declared: it is taken from its values.
                                Column c = r.GetString(0) == "" ? new Column { Name = name, Decl = null } : Column.FromDecl(name, r.GetString(0));
                                c.Identity = r.GetInt64(1) != 0;
                                c.Computed = r.GetInt64(2) != 0;
                                return c;
                            }
                    }
                    catch (SqliteException)
                    {
                    }
                }
            return string.IsNullOrEmpty(sqliteDecl) ? null : Column.FromDecl(name, sqliteDecl);
        }

        /// <summary>Rewrites T-SQL tokens into SQLite's dialect.</summary>
        public string Translate(List<Token> t)
        {
            StringBuilder sb = new StringBuilder();
            string limit = null;
            int level = 0;
            for (int i = 0; i < t.Count; i++)
            {
                Token x = t[i];
                string next = i + 1 < t.Count ? t[i + 1].Text : "";
                string outText = x.Text;
                switch (x.Kind)
                {
                    case TokenKind.String:
                        string value = x.Value;
                        // Only M/d/yyyy dates are recognized, and they are read the same way
                        // whatever SET DATEFORMAT or SET LANGUAGE says.
                        if (Regex.IsMatch(value, @"^\d{1,2}/\d{1,2}/\d{4}( \d{1,2}:\d{2}(:\d{2})?)?$"))
                            value = DateTime.ParseExact(value, new[] { "M/d/yyyy", "M/d/yyyy H:mm:ss", "M/d/yyyy H:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        if (i > 0 && t[i - 1].Is("LIKE"))
                            outText = Sql.Quote(Regex.Replace(value.Replace("\\", "\\\\"), @"\[([_%\[])\]", "\\$1")) + " ESCAPE '\\'";
                        else
                            outText = Sql.Quote(value);
                        break;
                    case TokenKind.Hex:
                        outText = "X'" + (x.Value.Length % 2 == 1 ? "0" : "") + x.Value + "'";
                        break;
                    case TokenKind.Variable:
                        if (x.Value == "@@identity" || x.Value == "@@scope_identity") outText = "last_insert_rowid()";
                        else if (x.Value == "@@rowcount") outText = "changes()";
                        else if (x.Value == "@@trancount") outText = InTransaction ? "1" : "0";
                        else if (x.Value == "@@error") outText = "0";
                        break;
                    case TokenKind.Quoted:
                    case TokenKind.Word:
                        if (x.Kind == TokenKind.Word && next == "(")
                        {
                            string f = Function(t, ref i);
                            if (f != null) { sb.Append(f).Append(' '); continue; }
                        }
                        // TOP becomes a single LIMIT at the end of the statement; PERCENT and WITH
                        // TIES are not handled.
                        if (x.Is("TOP") && level == 0)
                        {
                            int k = i + 1;
                            bool paren = t[k].IsSymbol("(");
                            if (paren) k++;
                            limit = t[k].Text;
                            i = k + (paren ? 1 : 0);
                            continue;
                        }
                        if (x.Is("WITH") && next == "(" && i + 2 < t.Count && t[i + 2].Is("NOLOCK"))
                            continue;
                        if (x.Is("COLLATE")) { i++; continue; }
                        outText = DottedName(t, ref i);
                        break;
                    case TokenKind.Symbol:
                        if (x.Text == "+" && (IsText(t, i - 1) || IsText(t, i + 1))) outText = "||";
                        // NOLOCK hints are dropped, since SQLite has no such locking option.
                        if (x.Text == "(" && i + 2 < t.Count && t[i + 1].Is("NOLOCK") && t[i + 2].IsSymbol(")")) { i += 2; continue; }
                        if (x.Text == "(") level++;
                        if (x.Text == ")") level--;
                        break;
                }
                sb.Append(outText).Append(' ');
            }
            if (limit != null) sb.Append("LIMIT ").Append(limit);
            return sb.ToString();
        }

        /// <summary>Whether the operand at k is text, so that + next to it concatenates as in T-SQL:
        /// a string, a variable holding one, or a column declared with a character type.</summary>
        bool IsText(List<Token> t, int k)
        {
            if (k < 0 || k >= t.Count) return false;
            Token x = t[k];
            if (x.Kind == TokenKind.String) return true;
            if (x.Kind == TokenKind.Variable) return Vars.ContainsKey(x.Value) && Vars[x.Value] is string;
            if (!x.IsName || x.Kind == TokenKind.Word && (k + 1 < t.Count && t[k + 1].IsSymbol("("))) return false;
            using (SqliteCommand cmd = new SqliteCommand("SELECT decl FROM __columns WHERE col = @c", conn, transaction))
            {
                cmd.Parameters.AddWithValue("@c", x.Name);
                object decl = cmd.ExecuteScalar();
                return decl is string && Column.FromDecl("", (string)decl).Kind == 's';
            }
        }

        /// <summary>A possibly dotted name, the schema dbo left out, the system views pointed at the catalog.</summary>
        string DottedName(List<Token> t, ref int i)
        {
            List<string> parts = new List<string> { t[i].Name };
            while (i + 1 < t.Count && t[i + 1].IsSymbol("."))
            {
                if (i + 2 < t.Count && t[i + 2].IsName) { parts.Add(t[i + 2].Name); i += 2; }
                else if (i + 2 < t.Count && t[i + 2].IsSymbol(".")) { parts.Add(""); i += 1; }
                else if (i + 2 < t.Count && t[i + 2].IsSymbol("*")) { parts.Add("*"); i += 2; }
                else break;
            }
            string last = parts[parts.Count - 1].ToLowerInvariant();
            bool system = parts.Take(parts.Count - 1).All(p => p == "" || p.Equals("master", StringComparison.OrdinalIgnoreCase) || p.Equals("sys", StringComparison.OrdinalIgnoreCase) || p.Equals("dbo", StringComparison.OrdinalIgnoreCase));
            if (system && (last == "sysdatabases" || (last == "databases" && parts.Count > 1)))
                return Sys + "databases";
            if (system && last == "master_files" && parts.Count > 1)
                return Sys + "master_files";
            List<string> kept = parts.Where((p, k) => !(k < parts.Count - 1 && (p == "" || p.Equals("dbo", StringComparison.OrdinalIgnoreCase)))).ToList();
            // The database part of a three-part name is dropped, so the name is looked up in the
            // current database.
            if (kept.Count == 3) kept.RemoveAt(0);
            if (t[i].Kind == TokenKind.Word && kept.Count == 1 && parts.Count == 1)
                return t[i].Text;
            return string.Join(".", kept.Select(p => p == "*" ? p : "\"" + p.Replace("\"", "\"\"") + "\""));
        }

        /// <summary>T-SQL functions that SQLite lacks or names otherwise; null for the others.</summary>
        string Function(List<Token> t, ref int i)
        {
            string name = t[i].Value;
            int close = Closing(t, i + 1);
            List<List<Token>> args = Arguments(t, i + 2, close);
            switch (name)
            {
                case "ISNULL": i = close; return "IFNULL(" + Translate(args[0]) + ", " + Translate(args[1]) + ")";
                case "LEN": i = close; return "LENGTH(RTRIM(" + Translate(args[0]) + "))";
                case "GETDATE": i = close; return "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')";
                // NEWID gives 32 lowercase hex digits without hyphens, not SQL Server's uppercase
                // hyphenated GUID form.
                case "NEWID": i = close; return "lower(hex(randomblob(16)))";
                case "SCOPE_IDENTITY": i = close; return "last_insert_rowid()";
                // FULLTEXTSERVICEPROPERTY is always 0, whatever property is asked for.
                case "FULLTEXTSERVICEPROPERTY": i = close; return "0";
                case "TEXTPTR": i = close; return "CAST(CAST(rowid AS TEXT) AS BLOB)";
                case "OBJECT_ID":
                    i = close;
                    string obj = Regex.Replace(args[0].Count == 1 ? args[0][0].Value : Translate(args[0]), @"^(\[?dbo\]?\.)", "", RegexOptions.IgnoreCase).Trim('[', ']');
                    // OBJECT_ID gives 1 or NULL rather than an object id, and its type argument is
                    // ignored.
                    return "(SELECT 1 FROM (SELECT name FROM sqlite_master UNION ALL SELECT name FROM __objects) WHERE name = " + Sql.Quote(obj) + " COLLATE NOCASE LIMIT 1)";
                case "CONVERT":
                    i = close;
                    // The style argument of CONVERT is ignored.
                    return "CAST(" + Translate(args[1]) + " AS " + SqliteType(Sql.Join(args[0])) + ")";
                case "CAST":
                    i = close;
                    int at = args[0].FindLastIndex(x => x.Is("AS"));
                    return "CAST(" + Translate(args[0].Take(at).ToList()) + " AS " + SqliteType(Sql.Join(args[0].Skip(at + 1))) + ")";
            }
            return null;
        }

        static string SqliteType(string decl)
        {
            char k = Column.FromDecl("", decl).Kind;
            return k == 'i' || k == 'b' ? "INTEGER" : k == 'f' || k == 'm' ? "REAL" : k == 'x' ? "BLOB" : "TEXT";
        }

        static int Closing(List<Token> t, int open)
        {
            int level = 0;
            for (int k = open; k < t.Count; k++)
            {
                if (t[k].IsSymbol("(")) level++;
                if (t[k].IsSymbol(")") && --level == 0) return k;
            }
            return t.Count - 1;
        }

        static List<List<Token>> Arguments(List<Token> t, int from, int close)
        {
            List<List<Token>> args = new List<List<Token>> { new List<Token>() };
            int level = 0;
            for (int k = from; k < close; k++)
            {
                if (t[k].IsSymbol("(")) level++;
                if (t[k].IsSymbol(")")) level--;
                if (level == 0 && t[k].IsSymbol(",")) { args.Add(new List<Token>()); continue; }
                args[args.Count - 1].Add(t[k]);
            }
            return args;
        }
    }
}
