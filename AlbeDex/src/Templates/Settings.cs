/*
 * Holds the application's static settings. The static constructor assigns a default connection
 * string and debug flag, then calls NSSettings.Load with an XML file beside the executable. Load
 * and Save pass a given path, or that default path, to NSSettings.
 */
using System.IO;
using System.Windows.Forms;

namespace AlbeDex.Templates
{
    public class Settings
    {
        static public string ConnectionString;
        static public bool DebugCommonLoadSave;//will crash on exceptions in data errors

        #region Load and Save
        static Settings()
        {
            //Place any initilizations
            ConnectionString = "Data Source=dbserver.example; Initial Catalog=AM;Integrated Security=SSPI";
            DebugCommonLoadSave = true;

            // Runs after the defaults are assigned, so anything it sets on these static fields
            // takes their place.
            NSSettings.Load(DefaultSavePath(), typeof(Settings));
        }

        public static string DefaultSavePath()
        {
            string fileName;
            fileName = @"Settings.xml";

            string savePath;
            savePath = Path.GetDirectoryName(Application.ExecutablePath);

            string saveFilePath;
            saveFilePath = Path.Combine(savePath, fileName);
            saveFilePath = Path.GetFullPath(saveFilePath); // "normalizes" the path
            return saveFilePath;
        }

        public static bool Load(string filePath)
        {
            // Only an exact empty string falls back to the default; null is passed on unchanged.
            if (filePath == "")
                filePath = DefaultSavePath();
            return NSSettings.Load(filePath, typeof(Settings));
        }


        public static bool Save(string filePath)
        {
            if (filePath == "")
                filePath = DefaultSavePath();
            return NSSettings.Save(filePath, typeof(Settings));
        }
        #endregion
    }
}
