using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Reads the fields of one TDS message.</summary>
    class TdsReader
    {
        readonly byte[] data;
        public int Pos;

        public TdsReader(byte[] data, int pos)
        {
            this.data = data;
            Pos = pos;
        }

        public bool AtEnd { get { return Pos >= data.Length; } }
        public byte Byte() { return data[Pos++]; }
        public ushort UShort() { Pos += 2; return BitConverter.ToUInt16(data, Pos - 2); }
        public int Int() { Pos += 4; return BitConverter.ToInt32(data, Pos - 4); }
        public uint UInt() { Pos += 4; return BitConverter.ToUInt32(data, Pos - 4); }
        public ulong ULong() { Pos += 8; return BitConverter.ToUInt64(data, Pos - 8); }

        public byte[] Bytes(int n)
        {
            byte[] b = new byte[n];
            Array.Copy(data, Pos, b, 0, n);
            Pos += n;
            return b;
        }

        public string Chars(int n) { return Encoding.Unicode.GetString(Bytes(n * 2)); }
        public string BVarChar() { return Chars(Byte()); }

        public void SkipAllHeaders()
        {
            Pos += (int)BitConverter.ToUInt32(data, Pos);
        }

        /// <summary>Reads a TYPE_INFO, then the value of that type (an RPC parameter).</summary>
        public object TypedValue(out Column type)
        {
            byte t = Byte();
            type = new Column();
            int maxLen = 0;
            switch (t)
            {
                case 0x30: type.Decl = "tinyint"; return Byte();
                case 0x32: type.Decl = "bit"; return Byte() != 0;
                case 0x34: type.Decl = "smallint"; return (short)UShort();
                case 0x38: type.Decl = "int"; return Int();
                case 0x7F: type.Decl = "bigint"; return (long)ULong();
                case 0x3E: type.Decl = "float"; return BitConverter.ToDouble(Bytes(8), 0);
                case 0x3D: type.Decl = "datetime"; return DateTimeValue(8);
                case 0x1F: type.Decl = "int"; return null;
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
                    maxLen = Byte();
                    int len = Byte();
                    type.Decl = t == 0x26 ? (maxLen == 8 ? "bigint" : maxLen == 2 ? "smallint" : maxLen == 1 ? "tinyint" : "int")
                        : t == 0x68 ? "bit" : t == 0x6D ? "float" : t == 0x6F ? "datetime" : t == 0x6E ? "money" : "uniqueidentifier";
                    if (len == 0) return null;
                    byte[] b = Bytes(len);
                    switch (t)
                    {
                        case 0x26: return len == 1 ? (object)b[0] : len == 2 ? (object)BitConverter.ToInt16(b, 0) : len == 4 ? (object)BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                        case 0x68: return b[0] != 0;
                        case 0x6D: return len == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                        case 0x6F: Pos -= len; return DateTimeValue(len);
                        case 0x6E: return len == 4 ? BitConverter.ToInt32(b, 0) / 10000m : ((long)BitConverter.ToUInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4)) / 10000m;
                        default: return new Guid(b).ToString();
                    }
                case 0x6A: case 0x6C:
                    Byte();
                    type.Decl = "decimal";
                    type.Precision = Byte();
                    type.Scale = Byte();
                    int dlen = Byte();
                    if (dlen == 0) return null;
                    bool positive = Byte() == 1;
                    byte[] mag = Bytes(dlen - 1);
                    Array.Resize(ref mag, mag.Length + 1);
                    decimal d = (decimal)new BigInteger(mag) / (decimal)BigInteger.Pow(10, type.Scale);
                    return positive ? d : -d;
                case 0x28:
                    type.Decl = "date";
                    return Byte() == 0 ? (object)null : DateValue();
                case 0x29: case 0x2A: case 0x2B:
                    byte scale = Byte();
                    type.Decl = t == 0x29 ? "time" : "datetime";
                    int tlen = Byte();
                    if (tlen == 0) return null;
                    int timeLen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                    byte[] tb = Bytes(timeLen);
                    Array.Resize(ref tb, 8);
                    long ticks = BitConverter.ToInt64(tb, 0) * (long)Math.Pow(10, 7 - scale);
                    DateTime date = t == 0x29 ? DateTime.MinValue : DateValue();
                    if (t == 0x2B) UShort();
                    return date.AddTicks(ticks);
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                    maxLen = UShort();
                    bool text = t != 0xA5 && t != 0xAD;
                    bool unicode = t == 0xE7 || t == 0xEF;
                    if (text) Bytes(5);
                    type.Decl = text ? "nvarchar" : "varbinary";
                    type.Size = maxLen == 0xFFFF ? -1 : unicode ? maxLen / 2 : maxLen;
                    byte[] raw;
                    if (maxLen == 0xFFFF)
                        raw = Plp();
                    else
                    {
                        int n = UShort();
                        raw = n == 0xFFFF ? null : Bytes(n);
                    }
                    if (raw == null) return null;
                    if (!text) return raw;
                    // Non-Unicode text is decoded as Latin-1 whatever collation came with it,
                    // where SQL Server uses the collation's code page; the same holds for the text
                    // type below.
                    return unicode ? Encoding.Unicode.GetString(raw) : Encoding.GetEncoding(28591).GetString(raw);
                case 0x23: case 0x63: case 0x22:
                    UInt();
                    if (t != 0x22) Bytes(5);
                    type.Decl = t == 0x22 ? "image" : "ntext";
                    type.Size = -1;
                    uint tl = UInt();
                    if (tl == 0xFFFFFFFF) return null;
                    byte[] tv = Bytes((int)tl);
                    return t == 0x22 ? (object)tv : t == 0x63 ? Encoding.Unicode.GetString(tv) : Encoding.GetEncoding(28591).GetString(tv);
                default:
                    // Only the type codes listed above are read here, and any other code gives
                    // error 8009, where SQL Server accepts more parameter types, such as xml and
                    // table-valued ones.
                    throw new SqlError(8009, "The incoming parameter type 0x" + t.ToString("X2") + " is not supported by the SQL Server stand-in.");
            }
        }

        DateTime DateTimeValue(int len)
        {
            if (len == 4)
                return new DateTime(1900, 1, 1).AddDays(UShort()).AddMinutes(UShort());
            int days = Int();
            uint ticks = UInt();
            return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
        }

        DateTime DateValue()
        {
            byte[] b = Bytes(3);
            return new DateTime(1, 1, 1).AddDays(b[0] | b[1] << 8 | b[2] << 16);
        }

        byte[] Plp()
        {
            ulong total = ULong();
            if (total == 0xFFFFFFFFFFFFFFFF) return null;
            MemoryStream ms = new MemoryStream();
            for (uint chunk = UInt(); chunk != 0; chunk = UInt())
                ms.Write(Bytes((int)chunk), 0, (int)chunk);
            return ms.ToArray();
        }
    }

    /// <summary>Writes a TDS token stream.</summary>
    class TdsWriter
    {
        /// <summary>
        /// The same collation is announced and sent with every string column, whatever collation
        /// the data has, unlike SQL Server.
        /// </summary>
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;

        public TdsWriter() { w = new BinaryWriter(ms); }

        public byte[] ToArray() { return ms.ToArray(); }
        public void Byte(byte b) { w.Write(b); }
        public void UShort(int v) { w.Write((ushort)v); }
        public void Int(int v) { w.Write(v); }
        public void Raw(byte[] b) { w.Write(b); }
        public void BVarChar(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

        /// <summary>A token whose body starts with its USHORT length.</summary>
        public void Sized(byte token, Action<TdsWriter> body)
        {
            TdsWriter inner = new TdsWriter();
            body(inner);
            byte[] b = inner.ToArray();
            Byte(token);
            UShort(b.Length);
            Raw(b);
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Sized(0xE3, t => { t.Byte(type); t.BVarChar(newValue); t.BVarChar(oldValue); });
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Sized(0xE3, t => { t.Byte(type); t.Byte((byte)newValue.Length); t.Raw(newValue); t.Byte((byte)oldValue.Length); t.Raw(oldValue); });
        }

        public void Collation7() { EnvChange(7, Collation, new byte[0]); }

        public void LoginAck()
        {
            Sized(0xAD, t =>
            {
                t.Byte(1);
                // The acknowledgement always carries the same TDS and version bytes whatever the
                // login asked for, where SQL Server reports the TDS version it negotiated and its
                // own build.
                t.Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                t.BVarChar("Microsoft SQL Server");
                t.Raw(new byte[] { 15, 0, 0, 0 });
            });
        }

        public void Message(bool error, int number, string text, byte severity)
        {
            Sized(error ? (byte)0xAA : (byte)0xAB, t =>
            {
                t.Int(number);
                t.Byte(1);
                t.Byte(severity);
                t.UsVarChar(text);
                t.BVarChar("STANDIN");
                t.BVarChar("");
                t.Int(1);
            });
        }

        public void Done(byte token, int status, int curCmd, long count)
        {
            Byte(token);
            UShort(status);
            UShort(curCmd);
            w.Write(count);
        }

        public void ColMetadata(List<Column> columns)
        {
            Byte(0x81);
            UShort(columns.Count);
            foreach (Column c in columns)
            {
                Int(0);
                UShort(0x0001 | (c.ReadOnly ? 0 : 0x0008) | (c.Identity ? 0x0010 : 0) | (c.Computed ? 0x0020 : 0));
                TypeInfo(c);
                BVarChar(c.Name);
            }
        }

        public void Row(List<Column> columns, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Count; i++)
                Value(columns[i], values[i]);
        }

        public void ReturnValue(int ordinal, string name, Column c, object value)
        {
            Byte(0xAC);
            UShort(ordinal);
            BVarChar(name);
            Byte(1);
            Int(0);
            UShort(0x0009);
            TypeInfo(c);
            Value(c, value);
        }

        /// <summary>
        /// Columns are narrowed to a few wire types here: every decimal goes out with precision 38,
        /// every date as datetime and all other text as nvarchar, where SQL Server sends each
        /// column's declared type.
        /// </summary>
        public void TypeInfo(Column c)
        {
            switch (c.Kind)
            {
                case 'i': Byte(0x26); Byte((byte)c.Width); break;
                case 'b': Byte(0x68); Byte(1); break;
                case 'f': Byte(0x6D); Byte(8); break;
                case 'm': Byte(0x6A); Byte(17); Byte(38); Byte(c.Scale); break;
                case 'd': Byte(0x6F); Byte(8); break;
                case 'x': Byte(0xA5); UShort(c.IsLong ? 0xFFFF : Math.Max(1, Math.Min(c.Size, 8000))); break;
                default: Byte(0xE7); UShort(c.IsLong ? 0xFFFF : Math.Max(1, Math.Min(c.Size, 4000)) * 2); Raw(Collation); break;
            }
        }

        public void Value(Column c, object v)
        {
            if (v == null || v is DBNull)
            {
                if (c.IsLong && (c.Kind == 's' || c.Kind == 'x')) w.Write(0xFFFFFFFFFFFFFFFF);
                else if (c.Kind == 's' || c.Kind == 'x') UShort(0xFFFF);
                else Byte(0);
                return;
            }
            switch (c.Kind)
            {
                case 'i':
                    long l = Convert.ToInt64(v);
                    Byte((byte)c.Width);
                    Raw(c.Width == 8 ? BitConverter.GetBytes(l) : c.Width == 4 ? BitConverter.GetBytes((int)l) : c.Width == 2 ? BitConverter.GetBytes((short)l) : new byte[] { (byte)l });
                    break;
                case 'b': Byte(1); Byte(Convert.ToBoolean(v) ? (byte)1 : (byte)0); break;
                case 'f': Byte(8); w.Write(Convert.ToDouble(v)); break;
                case 'm':
                    decimal d = Convert.ToDecimal(v);
                    BigInteger n = new BigInteger(Math.Round(Math.Abs(d) * (decimal)Math.Pow(10, c.Scale)));
                    byte[] mag = n.ToByteArray();
                    Byte(17);
                    Byte(d < 0 ? (byte)0 : (byte)1);
                    byte[] sixteen = new byte[16];
                    Array.Copy(mag, sixteen, Math.Min(mag.Length, 16));
                    Raw(sixteen);
                    break;
                case 'd':
                    DateTime t = v is DateTime ? (DateTime)v : DateTime.Parse(v.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    Byte(8);
                    Int((t.Date - new DateTime(1900, 1, 1)).Days);
                    w.Write((uint)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                default:
                    byte[] b = c.Kind == 'x' && v is byte[] ? (byte[])v : Encoding.Unicode.GetBytes(v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                    if (c.IsLong)
                    {
                        w.Write((ulong)b.Length);
                        if (b.Length > 0) { Int(b.Length); Raw(b); }
                        Int(0);
                    }
                    else
                    {
                        UShort(b.Length);
                        Raw(b);
                    }
                    break;
            }
        }
    }
}
