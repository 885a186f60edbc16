using System;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>A result column or parameter: its T-SQL type and flags.</summary>
    class Column
    {
        public string Name = "";
        public string Decl = "nvarchar";
        public int Size = 4000;
        public byte Precision = 18, Scale;
        public bool Identity, Computed;

        public bool ReadOnly { get { return Identity || Computed; } }
        public bool IsLong { get { return Size == -1 || Decl == "text" || Decl == "ntext" || Decl == "image" || Decl == "xml"; } }

        /// <summary>i integer, b bit, f float, m decimal, d date and time, x binary, s text.</summary>
        public char Kind
        {
            get
            {
                switch (Decl)
                {
                    case "int": case "bigint": case "smallint": case "tinyint": return 'i';
                    case "bit": return 'b';
                    case "float": case "real": return 'f';
                    case "decimal": case "numeric": case "money": case "smallmoney": return 'm';
                    case "datetime": case "smalldatetime": case "date": case "datetime2": return 'd';
                    case "binary": case "varbinary": case "image": case "timestamp": case "rowversion": return 'x';
                    default: return 's';
                }
            }
        }

        public int Width { get { return Decl == "bigint" ? 8 : Decl == "smallint" ? 2 : Decl == "tinyint" ? 1 : 4; } }

        /// <summary>The column of a declared type such as "nvarchar(50)", "[decimal] (18, 2)" or "varchar(max)".</summary>
        public static Column FromDecl(string name, string decl)
        {
            Column c = new Column();
            c.Name = name;
            Match m = Regex.Match(decl ?? "", @"^\s*\[?(\w+)\]?\s*(?:\(\s*(max|\d+)\s*(?:,\s*(\d+)\s*)?\))?", RegexOptions.IgnoreCase);
            string type = m.Success ? m.Groups[1].Value.ToLower() : "";
            // The type integer is taken as bigint here, whereas in T-SQL it is a synonym of int.
            c.Decl = type == "integer" ? "bigint" : type == "sysname" ? "nvarchar" : type == "" ? "nvarchar" : type;
            if (m.Groups[2].Success)
            {
                if (m.Groups[2].Value.ToLower() == "max") c.Size = -1;
                else if (c.Kind == 'm') c.Precision = byte.Parse(m.Groups[2].Value);
                else c.Size = int.Parse(m.Groups[2].Value);
            }
            if (m.Groups[3].Success) c.Scale = byte.Parse(m.Groups[3].Value);
            if (c.Decl == "money" || c.Decl == "smallmoney") c.Scale = 4;
            // Here nvarchar with no length keeps 4000, but in an SQL Server column declaration it
            // means nvarchar(1).
            if (c.Kind == 's' && !m.Groups[2].Success && c.Decl != "nvarchar") c.Size = c.Decl.EndsWith("char") ? 1 : 4000;
            if (c.Kind == 'x' && !m.Groups[2].Success) c.Size = c.Decl == "timestamp" || c.Decl == "rowversion" ? 8 : 8000;
            return c;
        }

        /// <summary>The column type for an expression's value.</summary>
        public static Column FromValue(string name, object v)
        {
            Column c = new Column();
            c.Name = name;
            if (v is long || v is int || v is short || v is byte)
                c.Decl = Convert.ToInt64(v) > int.MaxValue || Convert.ToInt64(v) < int.MinValue ? "bigint" : "int";
            else if (v is bool) c.Decl = "bit";
            else if (v is double || v is float) c.Decl = "float";
            else if (v is decimal) { c.Decl = "decimal"; c.Precision = 38; c.Scale = 10; }
            else if (v is DateTime) c.Decl = "datetime";
            else if (v is byte[]) { c.Decl = "varbinary"; c.Size = -1; }
            else if (v is string && ((string)v).Length > 4000) c.Size = -1;
            else if (v == null || v is DBNull) c.Decl = "int";
            return c;
        }
    }

    /// <summary>An error the server reports as an SQL error (SqlException on the client).</summary>
    class SqlError : Exception
    {
        public readonly int Number;
        public readonly byte Severity;

        public SqlError(int number, string message) : this(number, message, 16) { }

        public SqlError(int number, string message, byte severity) : base(message)
        {
            Number = number;
            Severity = severity;
        }
    }
}
