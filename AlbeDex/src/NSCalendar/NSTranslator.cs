using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace NSCalendar
{
    /// <summary>
    /// Translates whole texts through a table read from an XML file of
    /// &lt;translate from="..." to="..." /&gt; elements.
    /// </summary>
    public class NSTranslator
    {
        Dictionary<string, string> ownTranslations = new Dictionary<string, string>();

        /// <summary>
        /// When true, the translator reads and fills the table shared through NSTranslatorSettings.
        /// </summary>
        public bool UseGlobalSettings { get; set; }
        public bool Enabled { get; set; }

        Dictionary<string, string> Translations
        {
            get { return UseGlobalSettings ? NSTranslatorSettings.Translations : ownTranslations; }
        }

        /// <summary>
        /// Reads the file beside the executable (or at a full path); a missing file leaves nothing to translate.
        /// </summary>
        public void UseXMLFile(string fileName)
        {
            string path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), fileName);
            if (!File.Exists(path))
                return;
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlElement e in doc.GetElementsByTagName("translate"))
                Translations[e.GetAttribute("from")] = e.GetAttribute("to");
        }

        public string Translate(string text)
        {
            string translated;
            if (text != null && Translations.TryGetValue(text, out translated))
                return translated;
            return text;
        }
    }
}
