// SQL Server stand-in for this project's tests and tries (SQL Server can't be had on these machines).
// It speaks TDS as Mono's System.Data.SqlClient does, on 127.0.0.1 at the port given on its command
// line, and hands storage and queries on to SQLite (Mono.Data.Sqlite): one SQLite file per database,
// the list of databases in master.mdf of the data folder. It lets every login in (a plain sign-in
// stand-in) and understands the T-SQL that this project's code sends, not the whole language.
//
//   mono SqlServerStandIn.exe <port> <data folder>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe <port> <data folder>");
                Environment.Exit(2);
            }
            Catalog catalog = new Catalog(Path.GetFullPath(args[1]));
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0] + ", data in " + catalog.DataFolder);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread t = new Thread(() => new Session(client, catalog).Run());
                t.IsBackground = true;
                t.Start();
            }
        }
    }
}
