/*
 * Splits T-SQL text into tokens, then groups the tokens into statements, where IF keeps its
 * condition and branches and BEGIN ... END keeps its inner statements; Parse takes the list that
 * Tokenize returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    enum TokenKind { Word, Quoted, String, Number, Hex, Variable, Symbol }

    class Token
    {
        public TokenKind Kind;
        public string Text;      // as written
        public string Value;     // word in upper case, identifier or string content
        public int Start, End;   // in the source text

        public bool Is(string word) { return Kind == TokenKind.Word && Value == word; }
        public bool IsSymbol(string s) { return Kind == TokenKind.Symbol && Text == s; }
        public bool IsName { get { return Kind == TokenKind.Word || Kind == TokenKind.Quoted; } }
        public string Name { get { return Kind == TokenKind.Quoted ? Value : Text; } }
    }

    /// <summary>A statement: its tokens, and for IF and BEGIN ... END the statements inside.</summary>
    class Statement
    {
        public List<Token> Tokens = new List<Token>();
        public List<Token> Condition;                  // IF
        public Statement Then, Else;                   // IF
        public List<Statement> Block;                  // BEGIN ... END
        public string Keyword { get { return Tokens.Count > 0 ? Tokens[0].Value : ""; } }
        public string Text(string source)
        {
            return Tokens.Count == 0 ? "" : source.Substring(Tokens[0].Start, Tokens[Tokens.Count - 1].End - Tokens[0].Start);
        }
    }

    static class Sql
    {
        static readonly HashSet<string> StatementWords = new HashSet<string> {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "SET", "USE", "BACKUP", "RESTORE",
            "IF", "ELSE", "BEGIN", "END", "COMMIT", "ROLLBACK", "EXEC", "EXECUTE", "PRINT", "UPDATETEXT",
            "TRUNCATE", "GRANT" };

        public static List<Token> Tokenize(string s)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
                {
                    int close = s.IndexOf("*/", i + 2);
                    i = close < 0 ? s.Length : close + 2;
                    continue;
                }
                Token t = new Token { Start = i };
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
                {
                    t.Kind = TokenKind.String;
                    int j = i + (c != '\'' ? 2 : 1);
                    StringBuilder sb = new StringBuilder();
                    // A string with no closing quote takes the rest of the text here, where SQL
                    // Server reports an unclosed quotation mark as an error.
                    while (j < s.Length)
                    {
                        if (s[j] == '\'')
                        {
                            if (j + 1 < s.Length && s[j + 1] == '\'') { sb.Append('\''); j += 2; continue; }
                            j++;
                            break;
                        }
                        sb.Append(s[j++]);
                    }
                    t.Value = sb.ToString();
                    i = j;
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    int j = i + 1;
                    StringBuilder sb = new StringBuilder();
                    while (j < s.Length)
                    {
                        if (s[j] == close)
                        {
                            if (j + 1 < s.Length && s[j + 1] == close) { sb.Append(close); j += 2; continue; }
                            j++;
                            break;
                        }
                        sb.Append(s[j++]);
                    }
                    t.Kind = TokenKind.Quoted;
                    t.Value = sb.ToString();
                    i = j;
                }
                else if (c == '0' && i + 1 < s.Length && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    int j = i + 2;
                    while (j < s.Length && Uri.IsHexDigit(s[j])) j++;
                    t.Kind = TokenKind.Hex;
                    t.Value = s.Substring(i + 2, j - i - 2);
                    i = j;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    int j = i;
                    while (j < s.Length && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                    if (j < s.Length && (s[j] == 'e' || s[j] == 'E') && j + 1 < s.Length && (char.IsDigit(s[j + 1]) || s[j + 1] == '-' || s[j + 1] == '+'))
                    {
                        j += 2;
                        while (j < s.Length && char.IsDigit(s[j])) j++;
                    }
                    t.Kind = TokenKind.Number;
                    i = j;
                }
                else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    int j = i + 1;
                    while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '@' || s[j] == '#' || s[j] == '$')) j++;
                    t.Kind = c == '@' ? TokenKind.Variable : TokenKind.Word;
                    i = j;
                }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                    int len = two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "!<" || two == "!>" || two == "||" ? 2 : 1;
                    t.Kind = TokenKind.Symbol;
                    i += len;
                }
                t.End = i;
                t.Text = s.Substring(t.Start, t.End - t.Start);
                if (t.Kind == TokenKind.Word) t.Value = t.Text.ToUpperInvariant();
                if (t.Kind == TokenKind.Variable) t.Value = t.Text.ToLowerInvariant();
                tokens.Add(t);
            }
            return tokens;
        }

        public static List<Statement> Parse(List<Token> tokens)
        {
            List<Statement> list = new List<Statement>();
            int i = 0;
            while (i < tokens.Count)
            {
                Statement st = ParseStatement(tokens, ref i);
                if (st != null) list.Add(st);
            }
            return list;
        }

        static Statement ParseStatement(List<Token> t, ref int i)
        {
            while (i < t.Count && t[i].IsSymbol(";")) i++;
            if (i >= t.Count) return null;
            Statement st = new Statement();
            Token first = t[i];
            if (first.Is("IF"))
            {
                st.Tokens.Add(t[i++]);
                st.Condition = new List<Token>();
                int depth = 0;
                while (i < t.Count && !(depth == 0 && t[i].Kind == TokenKind.Word && StatementWords.Contains(t[i].Value) && st.Condition.Count > 0))
                {
                    if (t[i].IsSymbol("(")) depth++;
                    if (t[i].IsSymbol(")")) depth--;
                    st.Condition.Add(t[i++]);
                }
                st.Then = ParseStatement(t, ref i);
                while (i < t.Count && t[i].IsSymbol(";")) i++;
                if (i < t.Count && t[i].Is("ELSE"))
                {
                    i++;
                    st.Else = ParseStatement(t, ref i);
                }
                return st;
            }
            if (first.Is("BEGIN") && !(i + 1 < t.Count && (t[i + 1].Is("TRAN") || t[i + 1].Is("TRANSACTION"))))
            {
                st.Tokens.Add(t[i++]);
                st.Block = new List<Statement>();
                while (i < t.Count && !t[i].Is("END"))
                {
                    Statement inner = ParseStatement(t, ref i);
                    if (inner != null) st.Block.Add(inner);
                }
                i++;
                return st;
            }
            if (first.Is("CREATE") && i + 1 < t.Count)
            {
                string what = t[i + 1].Value;
                if (what == "VIEW" || what == "FUNCTION" || what == "PROCEDURE" || what == "PROC")
                {
                    while (i < t.Count) st.Tokens.Add(t[i++]);
                    return st;
                }
            }
            string kw = first.Value ?? "";
            st.Tokens.Add(t[i++]);
            int level = 0, cases = 0;
            bool sawSet = kw == "SET", sawSelect = false, sawValues = false;
            while (i < t.Count)
            {
                Token x = t[i];
                if (x.IsSymbol("(")) level++;
                else if (x.IsSymbol(")")) level--;
                else if (level == 0 && x.IsSymbol(";")) { i++; break; }
                else if (x.Is("CASE")) cases++;
                else if (x.Is("END") && cases > 0) cases--;
                else if (level == 0 && x.Kind == TokenKind.Word && StatementWords.Contains(x.Value))
                {
                    Token prev = t[i - 1];
                    bool continues =
                        (x.Value == "SET" && (kw == "UPDATE" || kw == "ALTER") && !sawSet)
                        || (x.Value == "SELECT" && ((kw == "INSERT" && !sawSelect && !sawValues) || prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")))
                        || ((x.Value == "EXEC" || x.Value == "EXECUTE") && kw == "INSERT")
                        || ((x.Value == "DELETE" || x.Value == "UPDATE") && prev.Is("ON"))
                        || (kw == "GRANT" && !st.Tokens.Any(a => a.Is("TO")));
                    if (!continues) break;
                    if (x.Value == "SET") sawSet = true;
                    if (x.Value == "SELECT") sawSelect = true;
                }
                if (x.Is("VALUES")) sawValues = true;
                st.Tokens.Add(x);
                i++;
            }
            return st;
        }

        /// <summary>Joins tokens back into text, with a space between them.</summary>
        public static string Join(IEnumerable<Token> tokens)
        {
            return string.Join(" ", tokens.Select(x => x.Text));
        }

        public static string Quote(string s)
        {
            return "'" + s.Replace("'", "''") + "'";
        }
    }
}
