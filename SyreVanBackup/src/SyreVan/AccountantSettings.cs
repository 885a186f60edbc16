/*
 * Holds process-wide settings as public static fields, which the static constructor fills through
 * NSSettings.Load from AccountantSettings.xml beside the executable before any member is first
 * used. ConnectionString builds on the raw connectionstring field. On the first read after a
 * change, it swaps a password placeholder for DBPassword and caches the result in cnnMod. Setting
 * it, or calling RefreshConnectionString, empties that cache. Load and Save fall back to the same
 * default path when given an empty string.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using AlbeDex;
using System.Windows.Forms;
namespace SyreVan
{
    public class AccountantSettings
    {
        public static string connectionstring = "";
        public static string DateFormat = "MM/dd/yyyy";
        public static string BackupDefaultPath = "";
        public static string SpecialVersion= "";
        public static string POSName= "";
        public static string SetupPath= "";
        public static string SalesReceiptPrinters= "";
        public static string StoreReceiptPrinters= "";
        public static bool PrintSalesReceipt= true;
        public static bool PrintStoreReceipt= false;

        private static string cnnMod = "";
        /// <summary>
        /// -1 means not read yet. PCode reads the relative file theme\pcode, resolved against the
        /// current working directory, once and keeps the parsed number, so later changes to the
        /// file are not seen.
        /// </summary>
        static int pCode = -1;
        public static int PCode
        {
            get
            {
                if (pCode == -1)
                {
                    System.IO.StreamReader reader = new System.IO.StreamReader(@"theme\pcode");
                    string a = reader.ReadToEnd();
                    reader.Close();
                    pCode = int.Parse(a);
                }
                return pCode;
            }
        }
        public static void RefreshConnectionString()
        {
            cnnMod = "";
        }
        internal static string DBPassword
        {
            get
            {
                return "<db-password>";
            }
        }
        
        public static string ConnectionString
        {
            get
            {
                if (cnnMod == "")
                {
                    // Turning each '3' into '%' gives the five-percent placeholder "%%%%%", the
                    // same token that clInstance.GetConnectionString and fNewYear replace.
                    string s = "33333";
                    s = s.Replace('3', '%');
                    cnnMod = connectionstring.Replace(s, AccountantSettings.DBPassword);
                }
                return cnnMod;
            }
            set
            {
                connectionstring = value;
                RefreshConnectionString();
            }
        }

        public static string DefaultSavePath()
        {
            string fileName = "AccountantSettings.xml";

            string path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), fileName));
            return path;
        }
        public static bool Load( string filePath)
        {
            if (filePath == "")
            {
                filePath = DefaultSavePath();
            }
            return NSSettings.Load(filePath, typeof(AccountantSettings));
        }

        public static bool Save(string filePath)
        {
            if (filePath == "")
            {
                filePath = DefaultSavePath();
            }
            return NSSettings.Save(filePath, typeof(AccountantSettings));
        }

        static AccountantSettings()
        {
            NSSettings.Load(DefaultSavePath(), typeof(AccountantSettings));
        }
    }
}
