// Stand-in for accountant.exe, the accounting program that Backup.exe belongs to (not part of this
// project). Backup.exe starts it beside itself after closing a financial year; this stand-in only
// records the arguments it was started with, one start a line, in accountant-started.txt beside it.
using System;
using System.IO;

namespace AccountantStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accountant-started.txt"), string.Join(" ", args) + Environment.NewLine);
        }
    }
}
