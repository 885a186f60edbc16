/*
 * Holds the gateway login, key and proxy settings as process-wide static fields, gives them
 * defaults in the static constructor and, outside web apps, overwrites them from an XML file
 * beside the executable through NSSettings. Load and Save given "" use that default path.
 */
using System.IO;

namespace AlbeDex
{
    public static class NSCreditCardSettings
    {
        static NSCreditCardSettings()
        {
            Login = "YOUR_API_LOGIN_ID";
            TransKey = "YOUR_TRANSACTION_KEY";
            WebProxy = "";
            WebProxyUserName = "";
            WebProxyPassword = "";
            WebProxyDomain = "";
            // If the file is missing, NSSettings.Load writes the current defaults to create it.
            if (!NSCCommon.IsWebApp)
                NSSettings.Load(DefaultSavePath(), typeof(NSCreditCardSettings));

        }
        public static string DefaultSavePath()
        {
            string fileName = "NSCreditCardSettings.xml";
            // The directory comes from the Windows Forms executable path.
            string path = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string savePath = Path.Combine(path, fileName);
            savePath = Path.GetFullPath(savePath);
            return savePath;
        }
        public static bool Load(string filePath)
        {
            if (filePath == "") filePath = DefaultSavePath();
            return NSSettings.Load(filePath, typeof(NSCreditCardSettings));
        }
        public static bool Save(string filePath)
        {
            if (filePath == "") filePath = DefaultSavePath();
            return NSSettings.Save(filePath, typeof(NSCreditCardSettings));
        }

        public static string Login;
        public static string TransKey;
        public static string WebProxy;
        public static string WebProxyUserName;
        public static string WebProxyPassword;
        public static string WebProxyDomain;
    }
}
