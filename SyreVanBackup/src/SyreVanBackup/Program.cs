/*
 * Entry point. On Windows NT it first rewrites the access rules of the executable's folder to give
 * the current user full control. It then reads the auto, silent and newyear flags in any case.
 * newyear runs fNewYear and skips any backup. Otherwise fBackup gets the auto and silent flags and
 * is shown unless silent.
 */
using NSCalendar;
using AlbeDex;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace SyreVanBackup
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                string identity = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                FileSystemAccessRule accessRule = new FileSystemAccessRule(identity, FileSystemRights.FullControl, AccessControlType.Allow);
                // A fresh DirectorySecurity holding only this rule is written over the folder's
                // explicit access rules instead of being added to them.
                DirectorySecurity ds = new DirectorySecurity();
                ds.SetAccessRule(accessRule);
                Directory.SetAccessControl(Path.GetDirectoryName(Application.ExecutablePath), ds);
                // InheritOnly makes this second rule apply to files and subfolders inside the
                // folder, not to the folder itself.
                FileSystemAccessRule ifAccessRule = new FileSystemAccessRule(identity, FileSystemRights.FullControl,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                    PropagationFlags.InheritOnly, AccessControlType.Allow);
                DirectorySecurity ifds = Directory.GetAccessControl(Path.GetDirectoryName(Application.ExecutablePath));
                ifds.AddAccessRule(ifAccessRule);
                Directory.SetAccessControl(Path.GetDirectoryName(Application.ExecutablePath), ifds);
            }


            bool silent = false;
            bool isauto = false;
            bool newYear = false;
            foreach (var item in args)
            {
                string argument = item.ToLower();
                if (argument == "auto")
                {
                    isauto = true;
                }
                else if (argument == "silent")
                {
                    silent = true;
                }
                else if (argument == "newyear" )
                {
                    newYear = true;
                }
            }
            // silent counts only together with auto.
            if (!isauto)
            {
                silent = false;
            }
            if (newYear)
            {
                Application.Run(new fNewYear());
                return;
            }
            fBackup f = new fBackup(isauto, silent);
            // In silent mode the form is constructed but never passed to Application.Run.
            if (!silent)
            {
                Application.Run(f);
            }
        }
    }
}
