/*
 * Serves one TDS client connection on the thread that Program starts for it. It reads packets into
 * whole messages and hands pre-login, LOGIN7, SSPI, SQL batch, RPC, attention and
 * transaction-manager messages to their handlers. The handlers work through the shared Engine, and
 * the token stream each one writes is sent back as one reply. When the client goes away, any open
 * transaction is rolled back and the engine and socket are closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>One client connection: TDS messages in, token streams out.</summary>
    class Session
    {
        const int PacketSize = 4096;
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly Engine engine;
        string loginDatabase = "master";
        long transactionId;
        Ntlm ntlm;

        public Session(TcpClient client, Catalog catalog)
        {
            this.client = client;
            stream = client.GetStream();
            engine = new Engine(catalog);
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] message;
                while ((message = Read(out type, out status)) != null)
                {
                    TdsWriter w = new TdsWriter();
                    if ((status & 0x18) != 0 && engine.Database != null)
                        Reset(w);
                    switch (type)
                    {
                        case 0x12: Send(PreLogin(), 0x04); continue;
                        case 0x10: if (!Login(message, w)) { Send(w.ToArray(), 0x04); return; } break;
                        case 0x11: if (!Sspi(message, w)) { Send(w.ToArray(), 0x04); return; } break;
                        case 0x01: Batch(message, w); break;
                        case 0x03: Rpc(message, w); break;
                        case 0x0E: TransactionRequest(message, w); break;
                        // An attention is acknowledged at once without cancelling anything. Each
                        // request has already run to its end before the next message is read,
                        // unlike SQL Server, which stops the running request.
                        case 0x06: w.Done(0xFD, 0x0020, 0, 0); break;
                        default: return;
                    }
                    Send(w.ToArray(), 0x04);
                }
            }
            catch (IOException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("session ended: " + e);
            }
            finally
            {
                try { engine.Rollback(); } catch (Exception) { }
                engine.Close();
                client.Close();
            }
        }

        byte[] Read(out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            type = status = 0;
            byte[] header = new byte[8];
            do
            {
                if (!Fill(header)) return null;
                type = header[0];
                int length = header[2] << 8 | header[3];
                byte[] body = new byte[length - 8];
                if (!Fill(body)) return null;
                message.Write(body, 0, body.Length);
                status |= (byte)(header[1] & 0x18);
                if ((header[1] & 0x01) != 0) break;
            } while (true);
            return message.ToArray();
        }

        bool Fill(byte[] b)
        {
            int got = 0;
            while (got < b.Length)
            {
                int n = stream.Read(b, got, b.Length - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }

        void Send(byte[] data, byte type)
        {
            int offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + n >= data.Length;
                byte[] p = new byte[n + 8];
                p[0] = type;
                p[1] = last ? (byte)1 : (byte)0;
                p[2] = (byte)((n + 8) >> 8);
                p[3] = (byte)(n + 8);
                p[5] = 0x33;
                p[6] = id++;
                Array.Copy(data, offset, p, 8, n);
                stream.Write(p, 0, p.Length);
                offset += n;
            } while (offset < data.Length);
        }

        static byte[] PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then the terminator and the data.
            byte[][] options = { new byte[] { 15, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            MemoryStream ms = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                ms.WriteByte((byte)i);
                ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
                ms.WriteByte(0); ms.WriteByte((byte)options[i].Length);
                offset += options[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (byte[] o in options) ms.Write(o, 0, o.Length);
            return ms.ToArray();
        }

        /// <summary>LOGIN7: any SQL login is let in; integrated security starts the NTLM exchange.</summary>
        bool Login(byte[] m, TdsWriter w)
        {
            Func<int, string> field = at =>
            {
                int offset = BitConverter.ToUInt16(m, at), length = BitConverter.ToUInt16(m, at + 2);
                return Encoding.Unicode.GetString(m, offset, length * 2);
            };
            loginDatabase = field(68);
            if (loginDatabase == "") loginDatabase = "master";
            bool integrated = (m[25] & 0x80) != 0;
            if (integrated)
            {
                int offset = BitConverter.ToUInt16(m, 78), length = BitConverter.ToUInt16(m, 80);
                ntlm = new Ntlm();
                byte[] challenge = ntlm.Challenge(m.Skip(offset).Take(length).ToArray());
                if (challenge == null)
                {
                    return Refuse(w, 18452, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.", 14);
                }
                w.Byte(0xED);
                w.UShort(challenge.Length);
                w.Raw(challenge);
                return true;
            }
            return Accept(w);
        }

        bool Sspi(byte[] m, TdsWriter w)
        {
            if (ntlm == null || !ntlm.Authenticate(m))
            {
                return Refuse(w, 18452, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.", 14);
            }
            return Accept(w);
        }

        bool Accept(TdsWriter w)
        {
            try
            {
                engine.Use(loginDatabase);
            }
            catch (SqlError)
            {
                return Refuse(w, 4060, "Cannot open database \"" + loginDatabase + "\" requested by the login. The login failed.", 11);
            }
            w.EnvChange(1, engine.Database, "master");
            w.Collation7();
            w.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
            w.LoginAck();
            w.Done(0xFD, 0, 0, 0);
            return true;
        }

        static bool Refuse(TdsWriter w, int number, string text, byte severity)
        {
            w.Message(true, number, text, severity);
            w.Done(0xFD, 0x0002, 0, 0);
            return false;
        }

        void Reset(TdsWriter w)
        {
            engine.Rollback();
            engine.Vars.Clear();
            w.EnvChange(18, new byte[0], new byte[0]);
            if (!engine.Database.Equals(loginDatabase, StringComparison.OrdinalIgnoreCase))
            {
                string old = engine.Database;
                engine.Use(loginDatabase);
                w.EnvChange(1, engine.Database, old);
            }
        }

        void Batch(byte[] m, TdsWriter w)
        {
            TdsReader r = new TdsReader(m, 0);
            r.SkipAllHeaders();
            engine.Vars.Clear();
            Respond(w, () => engine.Execute(Encoding.Unicode.GetString(m, r.Pos, m.Length - r.Pos)), 0xFD, null);
        }

        /// <summary>Writes the results of a batch or procedure; an error ends it with an ERROR token.</summary>
        void Respond(TdsWriter w, Func<List<Result>> run, byte done, Action afterResults)
        {
            string database = engine.Database;
            bool inTransaction = engine.InTransaction;
            List<Result> results;
            try
            {
                results = run();
            }
            catch (Exception e)
            {
                SqlError error = e as SqlError ?? new SqlError(50000, e.Message);
                EnvChanges(w, database, inTransaction);
                w.Message(true, error.Number, error.Message, error.Severity);
                w.Done(done, 0x0002, 0, 0);
                return;
            }
            EnvChanges(w, database, inTransaction);
            foreach (Result res in results)
            {
                if (res.Set != null)
                {
                    w.ColMetadata(res.Set.Columns);
                    foreach (object[] row in res.Set.Rows) w.Row(res.Set.Columns, row);
                }
                w.Done(done == 0xFE ? (byte)0xFF : (byte)0xFD, 0x0001 | (res.Count >= 0 ? 0x0010 : 0), res.Command, Math.Max(res.Count, 0));
            }
            if (afterResults != null) afterResults();
            w.Done(done, 0, 0, 0);
        }

        void EnvChanges(TdsWriter w, string database, bool inTransaction)
        {
            if (engine.Database != database)
                w.EnvChange(1, engine.Database, database);
            if (engine.InTransaction != inTransaction)
            {
                byte[] id = BitConverter.GetBytes(engine.InTransaction ? ++transactionId : transactionId);
                if (engine.InTransaction) w.EnvChange(8, id, new byte[0]);
                else w.EnvChange(10, new byte[0], id);
            }
        }

        /// <summary>RPC: sp_executesql with typed parameters, or a stored procedure by name.</summary>
        void Rpc(byte[] m, TdsWriter w)
        {
            TdsReader r = new TdsReader(m, 0);
            r.SkipAllHeaders();
            int nameLength = r.UShort();
            // Of the well-known procedure IDs, only 10 (sp_executesql) is recognised. Any other ID
            // becomes the name "?", which is then looked up as an ordinary stored procedure, where
            // SQL Server runs those system procedures.
            string proc = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Chars(nameLength);
            r.UShort();
            List<string> names = new List<string>();
            List<object> values = new List<object>();
            List<Column> types = new List<Column>();
            List<bool> output = new List<bool>();
            while (!r.AtEnd)
            {
                string name = r.BVarChar();
                byte status = r.Byte();
                Column type;
                object value = r.TypedValue(out type);
                names.Add(name);
                values.Add(value);
                types.Add(type);
                output.Add((status & 1) != 0);
            }
            Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                engine.Vars.Clear();
                for (int i = 2; i < names.Count; i++) engine.Vars[names[i]] = values[i];
                Respond(w, () => engine.Execute((string)values[0]), 0xFE, () => ReturnValues(w, names, types, output, engine.Vars, 2));
            }
            else
            {
                for (int i = 0; i < names.Count; i++) if (names[i] != "") args[names[i]] = values[i];
                List<object> positional = names.Where(n => n == "").Select((n, i) => values[i]).ToList();
                Respond(w, () => engine.Call(proc, args, positional), 0xFE, () =>
                {
                    ReturnValues(w, names, types, output, args, 0);
                    // The return status sent is always 0, where SQL Server sends the value of the
                    // procedure's RETURN.
                    w.Byte(0x79);
                    w.Int(0);
                });
            }
        }

        static void ReturnValues(TdsWriter w, List<string> names, List<Column> types, List<bool> output, Dictionary<string, object> vars, int first)
        {
            for (int i = first; i < names.Count; i++)
                if (output[i])
                {
                    object v;
                    vars.TryGetValue(names[i], out v);
                    w.ReturnValue(i, names[i], types[i], v);
                }
        }

        /// <summary>Transaction manager requests: begin, commit and rollback of the session's transaction.</summary>
        void TransactionRequest(byte[] m, TdsWriter w)
        {
            TdsReader r = new TdsReader(m, 0);
            r.SkipAllHeaders();
            int request = r.UShort();
            bool had = engine.InTransaction;
            byte[] id = BitConverter.GetBytes(transactionId);
            if (request == 5)
            {
                engine.Begin();
                w.EnvChange(8, BitConverter.GetBytes(++transactionId), new byte[0]);
            }
            else if (request == 7 || request == 8)
            {
                if (request == 7) engine.Commit(); else engine.Rollback();
                if (had) w.EnvChange(request == 7 ? (byte)9 : (byte)10, new byte[0], id);
            }
            // Transaction-manager requests other than begin (5), commit (7) and rollback (8) do
            // nothing and get a bare DONE, where SQL Server also handles its other request types.
            w.Done(0xFD, 0, 0, 0);
        }
    }
}
