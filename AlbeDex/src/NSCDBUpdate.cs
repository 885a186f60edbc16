using System.Text.RegularExpressions;

namespace AlbeDex
{
    public class NSCDBUpdate
    {
        /// <summary>
        /// Runs a script whose batches are separated by lines holding only GO, in order, each through
        /// NSCCommon.RunSqlNonQuery on the connection string, which reports a failed batch.
        /// Returns false when any batch failed.
        /// </summary>
        public static bool RunMultipleCommands(string connString, string sql)
        {
            bool ok = true;
            foreach (string batch in Regex.Split(sql, @"^\s*GO\s*$", RegexOptions.Multiline))
            {
                if (batch.Trim() == "")
                    continue;
                if (NSCCommon.RunSqlNonQuery(connString, batch) == -10)
                    ok = false;
            }
            return ok;
        }
    }
}
