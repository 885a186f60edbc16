/*
 * Records each CREATE VIEW, FUNCTION or PROCEDURE as its T-SQL text in the __objects table. A
 * procedure call tokenizes that text again, binds the parameters as a fresh set of session
 * variables and runs the body through Execute. It then copies those variables back into the named
 * arguments and restores the caller's variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>Views, functions and procedures, kept as definitions; procedures run by name.</summary>
    partial class Engine
    {
        void CreateObject(Statement st)
        {
            List<Token> t = st.Tokens;
            string kind = t[1].Value;
            int i = 2;
            string sqliteName = DottedName(t, ref i);
            string name = t[i].Name;
            // Any kind other than VIEW or FUNCTION is stored as a procedure, and only views are
            // handed to SQLite; SQL Server compiles every object when it is created.
            string type = kind == "VIEW" ? "V" : kind == "FUNCTION" ? "FN" : "P";
            // Creating an object under a name that is already stored replaces it silently, where
            // SQL Server refuses with error 2714.
            Exec("INSERT OR REPLACE INTO __objects VALUES (?, ?, '', ?)", name, type, st.Text(source));
            if (type == "V")
            {
                int body = t.FindIndex(i, x => x.Is("AS"));
                try
                {
                    Exec("CREATE VIEW " + sqliteName + " AS " + Translate(t.Skip(body + 1).ToList()));
                    Exec("DELETE FROM __objects WHERE name = ?", name);
                }
                catch (SqlError)
                {
                    // SQLite cannot run this view's query: it stays a definition that object_id finds.
                }
            }
        }

        /// <summary>EXEC name [@p =] value, ... : a procedure of this database.</summary>
        void ExecProcedure(List<Token> t, List<Result> results)
        {
            int i = 1;
            if (t.Count > 3 && t[1].Kind == TokenKind.Variable && t[2].IsSymbol("=")) i = 3;
            DottedName(t, ref i);
            string name = t[i].Name;
            Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            List<object> positional = new List<object>();
            foreach (List<Token> a in Arguments(t, i + 1, t.Count))
            {
                if (a.Count == 0) continue;
                List<Token> value = a.Where(x => !x.Is("OUTPUT") && !x.Is("OUT")).ToList();
                if (a.Count > 2 && a[0].Kind == TokenKind.Variable && a[1].IsSymbol("="))
                    args[a[0].Value] = Scalar("SELECT " + Translate(value.Skip(2).ToList()));
                else
                    positional.Add(Scalar("SELECT " + Translate(value)));
            }
            results.AddRange(Call(name, args, positional));
        }

        /// <summary>Runs a stored procedure's body with its parameters; output parameters come back in args.</summary>
        public List<Result> Call(string name, Dictionary<string, object> args, List<object> positional)
        {
            object def = Scalar("SELECT definition FROM __objects WHERE type = 'P' AND name = ?", name);
            if (def == null || def is DBNull)
                throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            string text = (string)def;
            List<Token> t = Sql.Tokenize(text);
            int i = 2;
            DottedName(t, ref i);
            int body = i + 1;
            int level = 0;
            while (body < t.Count && !(level == 0 && t[body].Is("AS")))
            {
                if (t[body].IsSymbol("(")) level++;
                if (t[body].IsSymbol(")")) level--;
                body++;
            }
            Dictionary<string, object> outer = Vars;
            Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            List<Token> declared = t.GetRange(i + 1, body - i - 1);
            int n = 0;
            foreach (List<Token> p in Arguments(declared, declared.Count > 0 && declared[0].IsSymbol("(") ? 1 : 0, declared.Count > 0 && declared[0].IsSymbol("(") ? declared.Count - 1 : declared.Count))
            {
                if (p.Count == 0 || p[0].Kind != TokenKind.Variable) continue;
                string pn = p[0].Value;
                int eq = p.FindIndex(x => x.IsSymbol("="));
                // A parameter that is neither passed nor given a default gets null here, where SQL
                // Server refuses the call with error 201.
                object v = args.ContainsKey(pn) ? args[pn] : n < positional.Count ? positional[n] : eq > 0 ? Scalar("SELECT " + Translate(p.Skip(eq + 1).Where(x => !x.Is("OUTPUT") && !x.Is("OUT")).ToList())) : null;
                Vars[pn] = v;
                n++;
            }
            try
            {
                string bodyText = text.Substring(t[body].End);
                List<Result> results = Execute(bodyText);
                foreach (string key in args.Keys.ToList())
                    if (Vars.ContainsKey(key)) args[key] = Vars[key];
                return results;
            }
            finally
            {
                Vars = outer;
            }
        }

        /// <summary>UPDATETEXT table.column @pointer offset deleteLength data: the pointer (from TEXTPTR) names the row.</summary>
        void UpdateText(List<Token> t)
        {
            int i = 1;
            string column = t[i].Name;
            List<string> parts = new List<string> { t[i].Name };
            while (i + 2 < t.Count && t[i + 1].IsSymbol(".")) { parts.Add(t[i + 2].Name); i += 2; }
            column = parts[parts.Count - 1];
            string table = parts[parts.Count - 2];
            object[] a = t.Skip(i + 1).Where(x => !x.IsSymbol(",")).Take(4).Select(x => x.Kind == TokenKind.Variable && Vars.ContainsKey(x.Value) ? Vars[x.Value] : Scalar("SELECT " + Translate(new List<Token> { x }))).ToArray();
            long row = long.Parse(System.Text.Encoding.ASCII.GetString(((byte[])a[0]).Where(b => b != 0).ToArray()));
            object current = Scalar("SELECT \"" + column + "\" FROM \"" + table + "\" WHERE rowid = ?", row);
            byte[] old = current as byte[] ?? new byte[0];
            int offset = a[1] == null || a[1] is DBNull ? old.Length : Convert.ToInt32(a[1]);
            int delete = a[2] == null || a[2] is DBNull ? old.Length - offset : Convert.ToInt32(a[2]);
            byte[] data = a[3] as byte[] ?? new byte[0];
            byte[] updated = old.Take(offset).Concat(data).Concat(old.Skip(offset + delete)).ToArray();
            Exec("UPDATE \"" + table + "\" SET \"" + column + "\" = ? WHERE rowid = ?", updated, row);
        }
    }
}
