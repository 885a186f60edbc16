// Card gateway stand-in for NSCreditCard (the card gateway, a billing service, can't be had here).
// It is a web proxy on 127.0.0.1: NSCreditCard reaches it through NSCreditCardSettings.WebProxy, its
// HTTPS request to the gateway comes in as CONNECT and is answered here under a certificate of this
// stand-in's own CA (make-certificate.sh makes both and has Mono trust the CA). It reads the fields that
// the request posts in its body and answers in the gateway's delimited form, declining every charge
// unless a caller has asked it to approve: GET http://127.0.0.1:<port>/approve (and /decline to go back).
//
//   mono CardGatewayStandIn.exe <port> <gateway.pfx>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;

namespace CardGatewayStandIn
{
    static class Program
    {
        static X509Certificate2 certificate;
        static bool approve;
        static int transactions = 1000;

        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CardGatewayStandIn.exe <port> <gateway.pfx>");
                Environment.Exit(2);
            }
            certificate = new X509Certificate2(args[1], "");
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Card gateway stand-in (proxy) listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    List<string> head = ReadHead(stream);
                    string[] request = head[0].Split(' ');
                    if (request[0] == "CONNECT")
                    {
                        Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                        SslStream tls = new SslStream(stream);
                        tls.AuthenticateAsServer(certificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                        stream = tls;
                        head = ReadHead(stream);
                        request = head[0].Split(' ');
                    }
                    string path = request[1];
                    if (path.EndsWith("/approve") || path.EndsWith("/decline"))
                    {
                        approve = path.EndsWith("/approve");
                        Respond(stream, approve ? "approving" : "declining");
                        return;
                    }
                    Respond(stream, Answer(HttpUtility.ParseQueryString(Body(stream, head))));
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("request failed: " + e.Message);
            }
        }

        /// <summary>The gateway's answer to a charge: 40 fields in the delimiter and encapsulation asked for.</summary>
        static string Answer(NameValueCollection f)
        {
            string[] r = new string[40];
            for (int i = 0; i < r.Length; i++) r[i] = "";
            string type = f["x_type"] ?? "";
            // Any non-empty login and key pass here, and approval follows only the /approve
            // switch, never the card number, expiry or amount. The real gateway checks the
            // credentials against a merchant account and judges the card itself.
            if (string.IsNullOrEmpty(f["x_login"]) || string.IsNullOrEmpty(f["x_tran_key"]))
                Result(r, "3", "13", "The merchant login ID or password is invalid or the account is inactive.");
            else if (string.IsNullOrEmpty(f["x_card_num"]) || string.IsNullOrEmpty(f["x_exp_date"]))
                Result(r, "3", "33", "Credit card number and expiration date are required.");
            else if ((type == "PRIOR_AUTH_CAPTURE" || type == "CREDIT" || type == "VOID") && string.IsNullOrEmpty(f["x_trans_id"]))
                Result(r, "3", "33", "The transaction ID is required for " + type + ".");
            else if (!approve)
                Result(r, "2", "2", "This transaction has been declined by the card gateway stand-in.");
            else
            {
                Result(r, "1", "1", "This transaction has been approved.");
                r[4] = "SI" + new Random().Next(1000, 9999);
                r[6] = Interlocked.Increment(ref transactions).ToString();
            }
            r[1] = "1";
            r[7] = f["x_invoice_num"] ?? "";
            r[8] = f["x_description"] ?? "";
            r[9] = f["x_amount"] ?? "";
            r[10] = f["x_method"] ?? "";
            r[11] = type;
            r[13] = f["x_first_name"] ?? "";
            r[14] = f["x_last_name"] ?? "";
            r[16] = f["x_address"] ?? "";
            r[17] = f["x_city"] ?? "";
            r[18] = f["x_state"] ?? "";
            r[19] = f["x_zip"] ?? "";
            r[20] = f["x_country"] ?? "";
            r[21] = f["x_phone"] ?? "";
            string delimiter = f["x_delim_char"] ?? ",", encapsulation = f["x_encap_char"] ?? "";
            return encapsulation + string.Join(encapsulation + delimiter + encapsulation, r) + encapsulation;
        }

        static void Result(string[] r, string code, string reason, string text)
        {
            r[0] = code;
            r[2] = reason;
            r[3] = text;
        }

        static List<string> ReadHead(Stream s)
        {
            List<string> lines = new List<string>();
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) >= 0)
            {
                if (b == '\n')
                {
                    string l = line.ToString().TrimEnd('\r');
                    if (l == "") break;
                    lines.Add(l);
                    line.Clear();
                }
                else line.Append((char)b);
            }
            if (lines.Count == 0) throw new IOException("no request");
            return lines;
        }

        /// <summary>The form that a POST carries, as long as its Content-Length says; empty for other requests.</summary>
        static string Body(Stream s, List<string> head)
        {
            string length = head.Find(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase));
            if (length == null) return "";
            if (head.Exists(h => h.StartsWith("Expect: 100-continue", StringComparison.OrdinalIgnoreCase)))
                Write(s, "HTTP/1.1 100 Continue\r\n\r\n");
            byte[] body = new byte[int.Parse(length.Substring(15).Trim())];
            for (int read = 0, n; read < body.Length; read += n)
                if ((n = s.Read(body, read, body.Length - read)) == 0) throw new IOException("request body cut short");
            return Encoding.ASCII.GetString(body);
        }

        static void Respond(Stream s, string body)
        {
            byte[] b = Encoding.ASCII.GetBytes(body);
            Write(s, "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + b.Length + "\r\nConnection: close\r\n\r\n");
            s.Write(b, 0, b.Length);
            s.Flush();
        }

        static void Write(Stream s, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            s.Write(b, 0, b.Length);
        }
    }
}
