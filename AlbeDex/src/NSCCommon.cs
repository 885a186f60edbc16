/*
 * Static helpers for opening SQL Server and OLE DB connections with a timed or user-driven retry
 * loop, running scalar, non-query, query and stored-procedure commands, and reporting failures.
 * Overloads that take a connection string open a connection through OpenSQLConnection or
 * OpenOleDbConnection, run one command, pass any exception to ShowError and close the connection
 * before returning. Overloads that take an open connection and transaction leave that connection
 * open for the caller. The static IsWebApp, Language and DontShowErrors settings are shared by
 * every caller and decide whether a failure shows a dialog, waits silently, is collected in Errors
 * or is thrown. Other helpers scramble text with a fixed key into printable characters, mask
 * passwords in connection strings, save and restore per-user form positions beside the executable,
 * show an input box and start external processes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using OleDb = System.Data.OleDb;
using NSCalendar;

namespace AlbeDex
{
    public class NSCCommon
    {
        /// <summary>
        /// Collects error texts from ShowError while DontShowErrors is true. Entries are only ever
        /// added here, so the list keeps growing until a caller clears it.
        /// </summary>
        public static List<string> Errors = new List<string>();
        public enum Languages
        {
            English=0,
            Farsi =  1
        }

        /// <summary>
        /// Chooses the wording of the connection retry dialogs. Because it is static, one setting
        /// applies to every caller in the process.
        /// </summary>
        static NSCCommon.Languages language = Languages.English;
        public static NSCCommon.Languages Language
        {
            get
            {
                return language;
            }
            set
            {
                language = value;
            }
        }


        /// <summary>
        /// When true, the connection retry loops sleep instead of showing a dialog, and ShowError
        /// throws instead of showing a message box.
        /// </summary>
        static bool isWebApp = false;
        public static bool IsWebApp
        {
            get
            {
                return isWebApp;
            }
            set
            {
                isWebApp = value;
            }
        }

        /// <summary>
        /// A value of -1 makes the Open*Connection overloads that take no retry count keep retrying
        /// until a connection opens or the user cancels.
        /// </summary>
        static int openConnectionDefaultRetryTimes = -1;
        public static int OpenConnectionDefaultRetryTimes
        {
            get
            {
                return openConnectionDefaultRetryTimes;
            }
            set
            {
                openConnectionDefaultRetryTimes=value;
            }
        }

        public static SqlConnection OpenSQLConnection(string connectionString)
        {
            return OpenSQLConnection(connectionString, OpenConnectionDefaultRetryTimes);
        }

        /// <summary>
        /// Returns an open connection, or null when the string is blank or the user cancels. With
        /// retryTimes = N (not -1) the loop allows N + 1 timed-out attempts; for example, 2 gives
        /// attempts at index 0, 1 and 2 and then returns null. A Retry click does not use up an
        /// attempt.
        /// </summary>
        public static SqlConnection OpenSQLConnection(string connectionString, int retryTimes)
        {
            // A blank string returns null at once, without a dialog or a wait.
            if (connectionString.Trim() == "")
                return null;

            SqlConnection conn = null;
            int index = 0;
            int seconds = 15;
            // With -1 the condition is always true, so only a successful open or a Cancel click
            // ends the loop.
            while (retryTimes == -1 || index != retryTimes + 1)
            {
                try
                {
                    conn = new SqlConnection(connectionString);
                    conn.Open();
                    return conn;
                }catch(Exception ex)
                {
                    // If the SqlConnection constructor threw, conn is still null here, and the
                    // NullReferenceException from Close or Dispose is swallowed by these empty
                    // catches.
                    try
                    {
                        conn.Close();
                    }catch(Exception)
                    {

                    }
                    try
                    {
                        conn.Dispose();
                    }catch (Exception)
                    {

                    }
                    conn = null;


                    // When the server could not be reached, every pool is cleared so the next
                    // attempt does not reuse a pooled connection left over from the failed server.
                    if (ex is System.Data.SqlClient.SqlException && ex.ToString().IndexOf("The server was not found or was not accessible.") >= 0)
                    {
                        try
                        {
                            SqlConnection.ClearAllPools();
                        }
                        catch { }

                    }




                    // On the desktop a non-modal box stays up for the wait, and DoEvents keeps its
                    // buttons responsive while this thread polls it.
                    if (!IsWebApp)
                    {
                        NSMessageBoxForm retryBox = new NSMessageBoxForm();
                        if (NSCCommon.Language == Languages.Farsi)
                        {
                           
                            retryBox.Design("امکان اتصال به بانک اطلاعاتی وجود ندارد.:\r\n" + HidePassword(connectionString) + "\r\nتلاش مجدد در  " + seconds.ToString() + " ثانیه...\r\n\r\n\r\n", "خطا در اتصال به بانک اطلاعاتی", MessageBoxButtons.RetryCancel, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
                            
                        }
                        else
                            retryBox.Design("عدم ارتباط با پایگاه داده ها:\r\n" + HidePassword(connectionString) + "\r\nTrying again in " + seconds.ToString() + " seconds...\r\n\r\n\r\n" + ex.ToString(), "Error connecting to database", MessageBoxButtons.RetryCancel, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
                        retryBox.TopMost = true;
                        retryBox.Show();
                        // 30 ticks of 500 ms give the 15-second wait that the message shows; if
                        // nothing is clicked, the loop runs out and the attempt counts toward
                        // retryTimes.
                        for (int i = 0; i < seconds * 2; i++)
                        {
                            Application.DoEvents();
                            // conn is null at this point, so Cancel makes the method return null
                            // to the caller.
                            if (retryBox.DialogResult == DialogResult.Cancel)
                            {
                                retryBox.Close();
                                return conn;
                            }
                            else if (retryBox.DialogResult == DialogResult.Retry)
                            {
                                retryBox.Close();
                                // Balanced by the index++ below, so a Retry click leads to a new
                                // attempt without using up one of the allowed retries.
                                index--;
                                break;
                            }
                            System.Threading.Thread.Sleep(500);
                        }
                        retryBox.Close();
                    }
                    else
                    {
                        // Without a UI the method just waits the full 15 seconds before the next
                        // attempt.
                        System.Threading.Thread.Sleep(seconds * 1000);
                    }


                    index++;
                    continue;
                }

                break;
            }

            return conn;
        }

        /// <summary>
        /// Tests whether a connection can be opened and closes it again at once. The catch breaks
        /// out of the loop, so exactly one open is made whatever retryTimes is, and ErrorMsg holds
        /// the exception text on failure.
        /// </summary>
        public static bool CanOpenSQLConnection(string connectionString, int retryTimes,out string ErrorMsg)
        {
            SqlConnection conn = null;
            int index = 0;
            ErrorMsg = "";
            while (retryTimes == -1 || index != retryTimes + 1)
            {
                try
                {
                    conn = new SqlConnection(connectionString);
                    conn.Open();
                    CloseSQLConnection(ref conn);
                    return true;
                }
                catch (Exception ex)
                {
                    ErrorMsg = ex.ToString();
                    try
                    {
                        conn.Close();
                    }
                    catch (Exception)
                    {

                    }
                    try
                    {
                        conn.Dispose();
                    }
                    catch (Exception)
                    {

                    }
                    conn = null;
                    break;

                    
                }
                
                index++;
               
            }

            return false;
        }

        /// <summary>
        /// The caller's connection and transaction are used only when both are given; otherwise a
        /// new connection is opened from ConnString for this one call.
        /// </summary>
        public static object RunSqlScalar(string ConnString,string Sql, SqlConnection conn, SqlTransaction transaction)
        {
            if(conn!=null && transaction!=null)
                return RunSqlScalar(conn, transaction, Sql);
            return RunSqlScalar(ConnString, Sql);
        }

        /// <summary>
        /// Returns null both when no connection could be opened and when the command failed, unless
        /// ShowError throws in web mode. A database NULL comes back as DBNull.
        /// </summary>
        public static object RunSqlScalar(string ConnString,string Sql)
        {
            SqlConnection conn = OpenSQLConnection(ConnString);
            if (conn == null)
                return null;

            SqlCommand cmd = new SqlCommand(Sql, conn);
            // Each command takes the shared NSCDBClass2.TIMEOUT rather than the provider default.
            cmd.CommandTimeout = NSCDBClass2.TIMEOUT;
            object o = null;
            try
            {
                o = cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                ShowError("Error running command '" + Sql + "' on connection string; '" + HidePassword(ConnString) + "'\r\n" + ex.ToString(), "RunSqlScalar");
            }
            finally
            {
                // Runs even when ShowError throws in web mode, so the connection is released on
                // that path as well.
                CloseSQLConnection(ref conn);
            }

            return o;
        }

        /// <summary>
        /// Works on a connection the caller owns and does not close it. The transaction is attached
        /// only when one is given.
        /// </summary>
        public static object RunSqlScalar(SqlConnection conn, SqlTransaction transaction, string Sql)
        {
            if (conn == null)
                return null;
            SqlCommand cmd = new SqlCommand(Sql, conn);
            cmd.CommandTimeout = NSCDBClass2.TIMEOUT;
            if (transaction != null)
                cmd.Transaction = transaction;
            object o = null;
            try
            {
                o = cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                ShowError("Error running command '" + Sql + "' on connection string; '" + HidePassword(conn.ConnectionString) + "'\r\n" + ex.ToString(), "RunSqlScalar");
            }
            return o;
        }


        /// <summary>
        /// Like the scalar version, this switches to the caller's connection only when both conn
        /// and transaction are non-null.
        /// </summary>
        public static int RunSqlNonQuery(string ConnString,string Sql, SqlConnection conn, SqlTransaction transaction)
        {
            if (conn != null && transaction != null)
                return RunSqlNonQuery( conn, transaction, Sql);
            return RunSqlNonQuery(ConnString, Sql);
        }

        public static int RunSqlNonQuery(string ConnString, string Sql)
        {
            // -1 keeps the shared NSCDBClass2.TIMEOUT, because only a timeout of 0 or more
            // overrides it.
            return RunSqlNonQuery(ConnString, Sql, -1);
        }

        public static int RunSqlNonQuery(string ConnString, string Sql,int timeout)
        {
            return RunSqlNonQuery(ConnString, Sql,timeout,true);
        }

        public static int RunSqlNonQuery(string ConnString, string Sql, int timeout, bool showMessage)
        {
            return RunSqlNonQuery(ConnString, Sql, timeout, showMessage, null);
        }

        public static int RunSqlNonQuery(string ConnString, string Sql, int timeout, bool showMessage, SqlParameter[] param)
        {
            Exception ex;
            return RunSqlNonQuery(ConnString, Sql, timeout, showMessage, param, out ex);
        }


        /// <summary>
        /// The return value is 0 when no connection opened, -10 when the command failed, and
        /// otherwise what ExecuteNonQuery reports. The exception is handed back through the out
        /// parameter, and showMessage = false keeps ShowError from being called.
        /// </summary>
        public static int RunSqlNonQuery(string ConnString, string Sql, int timeout, bool showMessage, SqlParameter[] param,out Exception exception)
        {

            exception = null;
            SqlConnection conn = OpenSQLConnection(ConnString);
            if (conn == null)
                return 0;
            SqlCommand cmd = new SqlCommand(Sql, conn);
            cmd.CommandTimeout = NSCDBClass2.TIMEOUT;
            // A timeout of 0 is passed through as well, and ADO.NET treats a CommandTimeout of 0
            // as no limit.
            if (timeout >= 0)
                cmd.CommandTimeout = timeout;

            if (param != null)
                cmd.Parameters.AddRange(param);

            int o = 0;
            try
            {
                o = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                if (showMessage)
                    ShowError("Error running command '" + Sql + "' on connection string; '" + HidePassword(ConnString) + "'\r\n" + ex.ToString(), "RunSqlNonQuery");
                exception = ex;
                // -10 is the failure marker; a successful command never returns a negative number
                // other than -1.
                o = -10;
            }
            finally
            {
                CloseSQLConnection(ref conn);
            }

            return o;
        }

        /// <summary>
        /// Uses the caller's open connection without closing it, and returns -10 when the command
        /// fails, as the other overloads do.
        /// </summary>
        public static int RunSqlNonQuery(SqlConnection conn, SqlTransaction transaction, string Sql)
        {
            if (conn == null)
                return 0;
            SqlCommand cmd = new SqlCommand(Sql, conn);
            cmd.CommandTimeout = NSCDBClass2.TIMEOUT;
            if (transaction != null)
                cmd.Transaction = transaction;
            int o=0;
            try
            {
                o=cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ShowError("Error running command '" + Sql + "' on connection string; '" + HidePassword(conn.ConnectionString) + "'\r\n" + ex.ToString(), "RunSqlNonQuery");
                o = -10;
            }
            return o;
        }





        /// <summary>
        /// Unlike the scalar and non-query dispatchers, this uses the given connection whenever
        /// conn is non-null, even when transaction is null.
        /// </summary>
        public static DataSet RunSqlQuery(string ConnString,string Sql, SqlParameter[] param,SqlConnection conn, SqlTransaction transaction)
        {
            if (conn == null)
                return RunSqlQuery(ConnString, Sql, param);
            return RunSqlQuery(conn,Sql, param, transaction);
        }

        public static DataSet RunSqlQuery(string ConnString,string Sql)
        {
            return RunSqlQuery(ConnString, Sql, null);
        }

        /// <summary>
        /// Returns a filled DataSet, or null when no connection opened or the query failed. The
        /// connection is opened only for this call.
        /// </summary>
        public static DataSet RunSqlQuery(string ConnString,string Sql,SqlParameter[] param)
        {
            SqlConnection conn = OpenSQLConnection(ConnString);
            if (conn == null)
                return null;
            SqlCommand cmd = new SqlCommand(Sql, conn);
            cmd.CommandTimeout = NSCDBClass2.TIMEOUT;
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            try
            {
                da.SelectCommand = cmd;
                if (param != null)
                    da.SelectCommand.Parameters.AddRange(param);
                da.Fill(ds);
            }
            catch (Exception ex)
            {
                ShowError("Error running command '" + Sql + "' on connection string; '" + HidePassword(ConnString) + "'\r\n" + ex.ToString(), "RunSqlQuery");
                ds = null;
            }
            finally
            {
                da.Dispose();
                CloseSQLConnection(ref conn);
            }
            return ds;
        }

        /// <summary>
        /// Uses the caller's connection without closing it. A transaction is needed when the
        /// connection has a pending one, because SqlCommand refuses to run on such a connection
        /// without it.
        /// </summary>
        public static DataSet RunSqlQuery(SqlConnection conn, string Sql, SqlParameter[] param,SqlTransaction transaction)
        {
            if (conn == null)
                return null;
            SqlCommand cmd = new SqlCommand(Sql, conn);
            cmd.CommandTimeout = NSCDBClass2.TIMEOUT;
            if(transaction!=null)
                cmd.Transaction=transaction;
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            try
            {
                da.SelectCommand = cmd;
                if (param != null)
                    da.SelectCommand.Parameters.AddRange(param);
                da.Fill(ds);
            }
            catch (Exception ex)
            {
                ShowError("Error running command '" + Sql + "' on connection string; '" + HidePassword(conn.ConnectionString) + "'\r\n" + ex.ToString(), "RunSqlQuery");
                ds = null;
            }
            da.Dispose();
            return ds;
        }

        /// <summary>
        /// Runs SprocName as a stored procedure rather than as SQL text. The parameters are added
        /// to the command as given.
        /// </summary>
        public static DataSet RunStoreProcQuery(string ConnString,string SprocName, SqlParameter[] param)
        {
            SqlConnection conn = OpenSQLConnection(ConnString);
            if (conn == null)
                return null;
            SqlCommand cmd = new SqlCommand(SprocName, conn);
            cmd.CommandTimeout = NSCDBClass2.TIMEOUT;
            cmd.CommandType = CommandType.StoredProcedure;
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            try
            {
                da.SelectCommand = cmd;
                if (param != null)
                    da.SelectCommand.Parameters.AddRange(param);
                da.Fill(ds);
            }
            catch (Exception ex)
            {
                ShowError("Error running command '" + SprocName + "' on connection string; '" + HidePassword(ConnString) + "'\r\n" + ex.ToString(), "RunSqlQuery");
                ds = null;
            }
            finally
            {
                da.Dispose();
                CloseSQLConnection(ref conn);
            }
            return ds;
        }

        /// <summary>
        /// SQL Server's object_Id returns NULL for an unknown name. Null from a failed or
        /// unconnected RunSqlScalar also yields false.
        /// </summary>
        public static bool DBObjectExists(string ConnString, string ObjName)
        {
            // Doubling single quotes keeps a name that contains ' inside the N'...' literal; a
            // null name becomes an empty string.
            object ret = RunSqlScalar(ConnString, string.Format("select object_Id(N'{0}')", (ObjName ?? "").Replace("'", "''")));
            if (ret == null || ret is DBNull)
                return false;
            return true;
        }


        /// <summary>
        /// Takes the variable by ref so the caller's reference is set to null, and a repeated call
        /// just returns.
        /// </summary>
        public static void CloseSQLConnection(ref SqlConnection conn)
        {
            if (conn == null)
                return;
            try
            {
                conn.Close();
            }
            catch (Exception)
            {

            }
            try
            {
                conn.Dispose();
            }
            catch (Exception)
            {

            }
            conn = null;
        }

        /// <summary>
        /// Maps each character of encryptUnreversable's output into codes 32 to 127 and never emits
        /// a quote character. For example, code 135 becomes 7, then 39, which is a single quote, so
        /// it finally becomes 36.
        /// </summary>
        public static string encryptUnreversableToText(string s)
        {
            string res = encryptUnreversable(s);
            string ret = "";
            char c;
            int i;
            for(int ii=0;ii<res.Length;ii++)
            {
                c = res[ii];
                i = c;
                // Input codes lie between 7 and 239, so after this step they are between 0 and
                // 127.
                if (i > 127)
                    i = i - 128;
                // Moves control codes 0 to 31 up to 32 to 63, which leaves 32 to 127.
                if (i < 32)
                    i = i + 32;
                if (i == '\''){
                    i = 36;
                }
                if (i == '\"')
                    i = 64;
                ret += "" + (char)i;
            }
            return ret;
        }

        /// <summary>
        /// Each output character comes from one input character and one key character chosen by a
        /// cyclic index. When that index is a multiple of 3, the index advances again and a second
        /// character is emitted, so the output is at least as long as the input.
        /// </summary>
        public static string encryptUnreversable(string s)
        {
            // The key is this literal with six positions overwritten, and its length stays that of
            // the literal.
            StringBuilder sb = new StringBuilder("gfdad&$#%$4mncvdfs@#KJ()*ghGFH^@#$+_&^^5646");
            sb[3] = 'o';
            sb[7] = 'r';
            sb[2] = '(';
            sb[12] = '2';
            sb[24] = 'q';
            sb[28] = '!';
            string key = sb.ToString();
            int klen = s.Length;
            int keylen = key.Length;
            string retText = "";
            // The starting key position depends on the input length, so inputs of different
            // lengths that share a prefix do not start at the same key character.
            int i = klen % keylen;
            int a = 0;
            for (int k = 0; k < klen; k++)
            {
                i++;
                i = i % keylen;
                // At index 0 the multiplier is 1 instead of 0, so the key character still affects
                // the result.
                a = s[k] + key[i] * (i == 0 ? 1 : i);
                // % 233 + 7 keeps every output code between 7 and 239; for example 500 becomes 34
                // + 7 = 41.
                a = a % 233 + 7;
                retText += "" + (char)a;
                if ((i % 3) == 0)
                {
                    i++;
                    i = i % keylen;
                    a = (s[k] + key[i]) * (i == 0 ? 1 : i);
                    a = a % 233 + 7;
                    retText += "" + (char)a;
                }

            }
            return retText;
        }

        /// <summary>
        /// When set, ShowError only records messages in Errors, and this takes priority over
        /// IsWebApp.
        /// </summary>
        public static bool DontShowErrors { get; set; }

        /// <summary>
        /// In web mode this throws. Callers that catch exceptions and then call ShowError therefore
        /// throw from inside their own catch block, and their finally blocks still close
        /// connections.
        /// </summary>
        public static void ShowError(string errorText,string Place)
        {
            if (DontShowErrors)
            {
                Errors.Add(("In " + Place + ": " + errorText));
            }
            else if(!IsWebApp)
                MessageBox.Show(errorText, Place, MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
            {
                throw new Exception("In " + Place + ": " + errorText);
            }
        }

        public static void SaveFormProperties(Form form, int userid)
        {
            SaveFormProperties(form, "" + userid);
        }

        /// <summary>
        /// Writes five lines to user&lt;userid&gt;\&lt;form name&gt;.fp beside the executable:
        /// window state, Top, Left, Height and Width. Any error is swallowed.
        /// </summary>
        public static void SaveFormProperties(Form form, string userid)
        {
            try
            {
                // Skips saving when the form lies more than 20 pixels off-screen or has no size,
                // as a minimized form does when Windows moves it far off-screen.
                if (form.Top >= -20 && form.Left >= -20 && form.Height > 0 && form.Width > 0)
                {
                    string filename = @"user" + userid + "\\" + form.Name + ".fp";
                    filename = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),filename);
                    if (!Directory.Exists(Path.GetDirectoryName(filename)))
                        Directory.CreateDirectory(Path.GetDirectoryName(filename));

                    StreamWriter sw = new StreamWriter(filename);
                    // A minimized state is saved as Normal, so the form is not restored minimized.
                    sw.WriteLine((int)(form.WindowState == FormWindowState.Minimized ? FormWindowState.Normal : form.WindowState));
                    sw.WriteLine(form.Top);
                    sw.WriteLine(form.Left);
                    sw.WriteLine(form.Height);
                    sw.WriteLine(form.Width);
                    sw.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public static void LoadFormProperties(Form form, int userid)
        {
            LoadFormProperties(form, "" + userid);
        }

        
        /// <summary>
        /// Restores Top and Left, and the size only for sizable borders, from the file written by
        /// SaveFormProperties. A value out of range returns at once and leaves the form as far as
        /// it got. Only an exception leads to the centering fallback below.
        /// </summary>
        public static void LoadFormProperties(Form form, string userid)
        {
            bool v = false;
            try
            {
                string filename = @"user" + userid + "\\" + form.Name + ".fp";
                filename = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),filename);
                if (!Directory.Exists(Path.GetDirectoryName(filename)))
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));
                if (File.Exists(filename))
                {
                    StreamReader sr = new StreamReader(filename);
                    // The saved window state line is read and ignored.
                    sr.ReadLine();
                    int i = int.Parse(sr.ReadLine());
                    // Position checks use the primary screen's working area; for example, a saved
                    // Top of 2000 on a 1040-pixel-high area returns before anything changes.
                    if (i < -20 || i > Screen.PrimaryScreen.WorkingArea.Height)
                        return;
                    form.StartPosition = FormStartPosition.Manual;
                    form.Top = i;
                    i = int.Parse(sr.ReadLine());
                    if (i < -20 || i > Screen.PrimaryScreen.WorkingArea.Width)
                        return;
                    form.Left = i;
                    // Fixed-border forms keep their designed size, and only their position is
                    // restored.
                    if (form.FormBorderStyle == FormBorderStyle.Sizable || form.FormBorderStyle == FormBorderStyle.SizableToolWindow)
                    {
                        i = int.Parse(sr.ReadLine());
                        if (i < 0)
                            return;
                        form.Height = i;
                        i = int.Parse(sr.ReadLine());
                        if (i < 0)
                            return;
                        form.Width = i;
                    }
                    sr.Close();
                }
                // Also reached when no file exists, so a missing file leaves the form's own start
                // position in place.
                v = true;
            }
            catch (Exception)
            {
            }
            // Reached only after an exception, such as a non-numeric or missing line; the form is
            // then placed in Normal state and centered on its parent unless it already centers on
            // the screen.
            if (!v)
            {
                form.WindowState = FormWindowState.Normal;
                if (form.StartPosition != FormStartPosition.CenterScreen)
                    form.StartPosition = FormStartPosition.CenterParent;
            }
        }

        public static string InputBox(string txt, string caption)
        {
            return InputBox(txt, caption, "");
        }

        /// <summary>
        /// Returns the entered text on OK and "" otherwise, so a cancel cannot be told apart from
        /// an empty entry.
        /// </summary>
        public static string InputBox(string txt, string caption, string defaultValue)
        {
            fInputBox inp = new fInputBox();
            inp.label1.Text = txt;
            inp.Text = caption;
            inp.textBox1.Text = defaultValue;
            if (inp.ShowDialog() == DialogResult.OK)
            {
                return inp.textBox1.Text;
            }
            return "";
        }


      


        public static OleDb.OleDbConnection OpenOleDbConnection(string connectionString)
        {
            
            return OpenOleDbConnection(connectionString, OpenConnectionDefaultRetryTimes);
        }

        /// <summary>
        /// Works like the SQL Server retry loop, except that a blank string is not rejected up
        /// front, no pools are cleared, and both languages show the exception text. Cancel returns
        /// null.
        /// </summary>
        public static OleDb.OleDbConnection OpenOleDbConnection(string connectionString, int retryTimes)
        {

            OleDb.OleDbConnection conn = null;
            int index = 0;
            int seconds = 15;
            // -1 retries without limit; with N the method gives up after N + 1 timed-out attempts,
            // and Retry clicks are not counted.
            while (retryTimes == -1 || index != retryTimes + 1)
            {
                try
                {
                    conn = new OleDb.OleDbConnection(connectionString);
                    conn.Open();
                    return conn;
                }
                catch (Exception ex)
                {
                    try
                    {
                        conn.Close();
                    }
                    catch (Exception)
                    {

                    }
                    try
                    {
                        conn.Dispose();
                    }
                    catch (Exception)
                    {

                    }
                    conn = null;

                    // The same 15-second dialog or sleep as in OpenSQLConnection, and it decides
                    // whether the attempt counts.
                    if (!IsWebApp)
                    {
                        NSMessageBoxForm retryBox = new NSMessageBoxForm();
                        if (NSCCommon.Language == Languages.Farsi)
                            retryBox.Design("امکان اتصال به بانک اطلاعاتی وجود ندارد.:\r\n" + HidePassword(connectionString) + "\r\nتلاش مجدد در  " + seconds.ToString() + " ثانیه...\r\n\r\n\r\n" + ex.ToString(), "خطا در اتصال به بانک اطلاعاتی", MessageBoxButtons.RetryCancel, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
                        else
                            retryBox.Design("Could not connect to database:\r\n" + HidePassword(connectionString) + "\r\nTrying again in " + seconds.ToString() + " seconds...\r\n\r\n\r\n" + ex.ToString(), "Error connecting to database", MessageBoxButtons.RetryCancel, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
                        retryBox.TopMost = true;
                        retryBox.Show();
                        for (int i = 0; i < seconds * 2; i++)
                        {
                            Application.DoEvents();
                            if (retryBox.DialogResult == DialogResult.Cancel)
                            {
                                retryBox.Close();
                                return conn;
                            }
                            else if (retryBox.DialogResult == DialogResult.Retry)
                            {
                                retryBox.Close();
                                index--;
                                break;
                            }
                            System.Threading.Thread.Sleep(500);
                        }
                        retryBox.Close();
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(seconds * 1000);
                    }
                    index++;
                    continue;
                }

                break;
            }

            return conn;
        }

        /// <summary>
        /// Sets the caller's variable to null through ref, so a repeated call just returns.
        /// </summary>
        public static void CloseOleDbConnection(ref OleDb.OleDbConnection conn)
        {
            if (conn == null)
                return;
            try
            {
                conn.Close();
            }
            catch (Exception)
            {

            }
            try
            {
                conn.Dispose();
            }
            catch (Exception)
            {

            }
            conn = null;
        }

        /// <summary>
        /// Replaces the value after the first "password" (in any case) with asterisks up to the
        /// next ';'. For example, "Server=x;Password=abc;" becomes "Server=x;Password=***;". A null
        /// string throws.
        /// </summary>
        public static string HidePassword(string conString)
        {
            int i = conString.ToLower().IndexOf("password");
            if (i < 0) return conString;
            // 8 is the length of "password", so the search for '=' starts right after the word.
            i = i + 8;
            StringBuilder sb = new StringBuilder(conString);

            while (i < sb.Length && sb[i] != '=')
                i++;
            i++;
            // Stops at the end of the string too, so a password given last without a trailing ';'
            // is still fully masked.
            while (i < sb.Length && sb[i] != ';')
                sb[i++] = '*';
            return sb.ToString();

        }

        /// <summary>
        /// Opens an OLE DB connection for one scalar command and always closes it. Returns null
        /// when no connection opened or the command failed.
        /// </summary>
        public static object RunOleDbScalar(string ConnString, string Sql)
        {
            OleDb.OleDbConnection conn = OpenOleDbConnection(ConnString);
            if (conn == null)
                return null;

            OleDb.OleDbCommand cmd = new OleDb.OleDbCommand(Sql, conn);
            object o = null;
            try
            {
                o = cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                ShowError("Error running command '" + Sql + "' on connection string; '" + HidePassword(ConnString) + "'\r\n" + ex.ToString(), "RunOleDbScalar");
            }
            finally
            {
                CloseOleDbConnection(ref conn);
            }

            return o;
        }

        /// <summary>
        /// Returns 0 when no connection opened and -10 on failure, as the SQL Server version does.
        /// Unlike that version, no command timeout is set here.
        /// </summary>
        public static int RunOleDbNonQuery(string ConnString, string Sql)
        {
            OleDb.OleDbConnection conn = OpenOleDbConnection(ConnString);
            if (conn == null)
                return 0;
            OleDb.OleDbCommand cmd = new OleDb.OleDbCommand(Sql, conn);
            int o = 0;
            try
            {
                o = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ShowError("Error running command '" + Sql + "' on connection string; '" + HidePassword(ConnString) + "'\r\n" + ex.ToString(), "RunOleDbNonQuery");
                o = -10;
            }
            finally
            {
                CloseOleDbConnection(ref conn);
            }

            return o;
        }

        /// <summary>
        /// Uses the caller's connection, does not check it for null and does not close it. Returns
        /// null when the query fails.
        /// </summary>
        public static DataSet RunOleDbQuery(OleDb.OleDbConnection conn, string Sql)
        {
            OleDb.OleDbCommand cmd = new OleDb.OleDbCommand(Sql, conn);
            OleDb.OleDbDataAdapter da = new OleDb.OleDbDataAdapter();
            DataSet ds = new DataSet();
            try
            {
                da.SelectCommand = cmd;
                da.Fill(ds);
            }
            catch (Exception ex)
            {
                ShowError("Error running command '" + Sql + "'\r\n" + ex.ToString(), "RunOleDbQuery");
                ds = null;
            }
            da.Dispose();
            return ds;
        }

        /// <summary>
        /// Opens a connection only for this query and closes it again after the shared overload has
        /// filled the DataSet.
        /// </summary>
        public static DataSet RunOleDbQuery(string ConnString, string Sql)
        {

            OleDb.OleDbConnection conn = OpenOleDbConnection(ConnString);
            if (conn == null)
                return null;
            DataSet ds = RunOleDbQuery(conn, Sql);
            CloseOleDbConnection(ref conn);
            return ds;
        }


        /// <summary>
        /// Returns true once the process has started (async) or has exited (sync). The exit code is
        /// not checked, and err holds the exception text when the start fails.
        /// </summary>
        public static bool RunCMD(string sCMDFile, string sArguments, bool async, string workingDir, ProcessWindowStyle winStyle, out string err)
        {
            Process p = new Process();
            err = "";
            try
            {
                p.StartInfo.FileName = sCMDFile;
                p.StartInfo.Arguments = sArguments;
            // An empty workingDir leaves the default working directory in place.
            if (workingDir != "")
                p.StartInfo.WorkingDirectory = workingDir;
 
                p.StartInfo.WindowStyle = winStyle;
                p.Start();
                // With async = false the call blocks until the process ends; on a UI thread the
                // window stops responding until then.
                if (!async)
                    p.WaitForExit();
            
                return true;
            }catch(Exception ex)
            {
                err = ex.ToString();
            }
            return false;
        }
    }
}
