/*
 * Saves and restores settings as XML files of setting elements. The typed Load and Save reflect
 * over a type's public fields, static ones when no instance is given, and store each field as name
 * and value text that convert turns back into the field's type. Names in the file that match no
 * field are ignored, and fields absent from the file keep their values. The array overloads write
 * values in document order and read them back as strings. Failures are reported through
 * NSCCommon.ShowError and return false.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Collections;

namespace AlbeDex
{
    public class NSSettings
    {
        static NSSettings()
        {
        }

        #region save/load
        public static string UserSpecificFileName(int userId, string FormName, string settingName, string extension)
        {
            return UserSpecificFileName(userId.ToString(), FormName, settingName, extension);
        }
        /// <summary>
        /// Builds a relative path such as user7/Main_grid.xml (with the platform's separator) from
        /// user 7, form "Main", setting "grid" and extension "xml", and creates the folder if
        /// needed.
        /// </summary>
        public static string UserSpecificFileName(string userId, string FormName, string settingName, string extension)
        {
            string path = Path.Combine("user" + userId, FormName + "_" + settingName + "." + extension);
            if (!Directory.Exists(Path.GetDirectoryName(path)))
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        /// <summary>
        /// Writes the result to op and returns false on failure. Enums are parsed case-sensitively
        /// first and case-insensitively as a fallback. Other types are matched by lower-cased type
        /// name, so only the listed types convert.
        /// </summary>
        static private bool convert(string val, Type type, ref object op)
        {
            try
            {
                if (type.IsEnum)
                {
                    try
                    {
                        op = Enum.Parse(type, val, false);
                    }
                    catch (Exception)
                    {
                        op = Enum.Parse(type, val, true);
                    }
                    return true;
                }
                switch (type.Name.ToLower())
                {
                    case "int32": op = int.Parse(val); break;
                    case "int64": op = long.Parse(val); break;
                    case "string": op = val; break;
                    case "single": op = float.Parse(val); break;
                    case "double": op = double.Parse(val); break;
                    case "boolean": op = bool.Parse(val); break;

                    case "font": 
                        // Format is name^size^style; a missing or unparsable size becomes 9 and a
                        // bad style stays Regular.
                        string[] ss = val.Split('^');
                        string fontName = ss.Length >= 0 ? ss[0] : "Tahoma";
                        float em = 9;
                        if (ss.Length < 2 || !float.TryParse(ss[1], out em)) em = 9;
                        System.Drawing.FontStyle fs = System.Drawing.FontStyle.Regular;
                        if (ss.Length >= 3) try { fs = (System.Drawing.FontStyle)Enum.Parse(typeof(System.Drawing.FontStyle), ss[2]); }
                            catch (Exception) { }
                        op = new System.Drawing.Font(fontName, em, fs);
                        break;
                    case "margins": 
                        // Format is left^right^top^bottom, the order Save writes; a wrong part
                        // count gives 150 on every side, and each unparsable part becomes 150.
                        string[] mm = val.Split('^'); 
                        op = new System.Drawing.Printing.Margins(150, 150, 150, 150);
                        if (mm.Length == 4)
                        {
                            int[] ih = new int[4];
                            for (int index = 0; index < 4; ++index )
                                if (!int.TryParse(mm[index], out ih[index])) ih[index] = 150;
                            op = new System.Drawing.Printing.Margins(ih[0], ih[1], ih[2], ih[3]);
                        }
                        break;

                    case "datetime": op = DateTime.Parse(val); break;

                    default: NSCCommon.ShowError("Unknown type: " + type, "NSSettigs->convert"); return false;
                }
            }
            catch (Exception e)
            {
                NSCCommon.ShowError("Cannot convert " + val + " to " + type + ". " + e.ToString(),
                    "NSSettings.convert");
                return false;
            }
            return true;
        }
        static public bool Load(string fileName, Type settingsType)
        {
            return Load(fileName, settingsType, null);
        }
        /// <summary>
        /// A missing file is first created from the current values and false is returned. With o
        /// null only public static fields are matched; with an instance, the public fields of the
        /// type are used.
        /// </summary>
        static public bool Load(string fileName, Type settingsType, object o)
        {
            bool res = true;
            #region for reading
            if (!File.Exists(fileName))
            {
                Save(fileName, settingsType);
                return false;
            }
            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(fileName);
                reader.WhitespaceHandling = WhitespaceHandling.None;
                FieldInfo[] fields = o == null ? settingsType.GetFields(BindingFlags.Static | BindingFlags.Public)
                        : settingsType.GetFields();
                string name = "";
                string val = "";
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "setting")
                    {
                        name = reader.GetAttribute("name");
                        val = reader.GetAttribute("value");
                        for (int i = 0; i < fields.Length; ++i)
                        {
                            FieldInfo field = fields[i];
                            string fieldName = field.Name;
                            if (fieldName != name) continue;
                            object op = null;
                            // "~~~null" is the marker Save writes for a null value.
                            if (val == "~~~null") field.SetValue(o, null);
                            else
                            {
                                // A failed conversion marks the whole load false but leaves the
                                // field unchanged, and the remaining settings are still applied.
                                if (!convert(val, field.FieldType, ref op))
                                    res = false;
                                else field.SetValue(o, op);
                            }
                            break;
                        }
                    }
                }
                reader.Close();
            }
            catch (Exception e)
            {
                NSCCommon.ShowError("Error reading settings file: " + fileName + "\r\n" + e.ToString(),
                        "NSSettings->Load");
                try { reader.Close(); }
                catch (Exception) { }
                return false;
            }
            #endregion for reading
            return res;
        }
        static public bool Save(string fileName, Type settingsType)
        {
            return Save(fileName, settingsType, null);
        }
        /// <summary>
        /// Null values become "~~~null", Font and Margins use ^-separated parts that convert reads
        /// back, and any other value uses ToString. The file is written in UTF-16.
        /// </summary>
        static public bool Save(string fileName, Type settingsType, object o)
        {
            bool res = true;
            #region for writing
            try
            {
                XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.Unicode);
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 4;
                writer.WriteStartDocument(true);
                writer.WriteStartElement("settings");
                FieldInfo[] fields = o == null ? settingsType.GetFields(BindingFlags.Static | BindingFlags.Public)
                        : settingsType.GetFields();
                for (int index = 0; index < fields.Length; index++)
                {
                    FieldInfo field = fields[index];
                    string nm = field.Name;
                    object val = field.GetValue(o);
                    string vals = "";
                    if (val == null) vals = "~~~null";
                    else if (val is System.Drawing.Font) { System.Drawing.Font f = val as System.Drawing.Font; vals = f.FontFamily.Name + "^" + f.Size + "^" + f.Style; }
                    else if (val is System.Drawing.Printing.Margins) { System.Drawing.Printing.Margins m = val as System.Drawing.Printing.Margins; vals = m.Left + "^" + m.Right + "^" + m.Top + "^" + m.Bottom; }
                    else vals = val.ToString();
                    writer.WriteStartElement("setting");
                    writer.WriteAttributeString("name", nm);
                    writer.WriteAttributeString("value", vals);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }
            catch (Exception e)
            {
                NSCCommon.ShowError("Error writing settings file: " + fileName + "\r\n" + e.ToString(), 
                    "NSSettings->Save");
                return false;
            }
            #endregion for writing
            return res;
        }
        /// <summary>
        /// The index attribute is written, but Load with an object array ignores it and relies on
        /// document order.
        /// </summary>
        static public bool Save(string fileName, string[] array)
        {
            bool res = true;
            #region for writing
            try
            {
                XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.Unicode);
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 4;
                writer.WriteStartDocument(true);
                writer.WriteStartElement("settings");
                for (int index = 0; index < array.Length; index++)
                {
                    writer.WriteStartElement("setting");
                    writer.WriteAttributeString("index", index.ToString());
                    writer.WriteAttributeString("value", array[index]);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }
            catch (Exception e)
            {
                NSCCommon.ShowError("Error writing settings file: " + fileName + "\r\n" + e.ToString(),
                        "NSSettings->Save");
                return false;
            }
            #endregion for writing
            return res;
        }
        /// <summary>
        /// A null element throws in ToString; the exception is caught and false is returned.
        /// </summary>
        static public bool Save(string fileName, object[] array)
        {
            bool res = true;
            #region for writing
            try
            {
                XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.Unicode);
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 4;
                writer.WriteStartDocument(true);
                writer.WriteStartElement("settings");
                for (int index = 0; index < array.Length; index++)
                {
                    writer.WriteStartElement("setting");
                    writer.WriteAttributeString("value", array[index].ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }
            catch (Exception e)
            {
                NSCCommon.ShowError("Error writing settings file: " + fileName + "\r\n" + e.ToString(), 
                    "NSSettings->Save");
                return false;
            }
            #endregion for writing
            return res;
        }
        /// <summary>
        /// array stays null when the file is missing or reading fails; values come back as strings,
        /// not in their original types.
        /// </summary>
        static public bool Load(string fileName, out object[] array)
        {
            bool res = true;
            array = null;
            #region for reading
            if (!File.Exists(fileName))
            {
                return false;
            }
            XmlTextReader reader = null;
            ArrayList tempArray = new ArrayList();
            try
            {
                reader = new XmlTextReader(fileName);
                reader.WhitespaceHandling = WhitespaceHandling.None;
                string val = "";
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "setting")
                    {
                        val = reader.GetAttribute("value");
                        tempArray.Add(val);
                    }
                }
                reader.Close();
                array = new object[tempArray.Count];
                int size = 0;
                foreach (object o in tempArray) array[size++] = o;
            }
            catch (Exception e)
            {
                NSCCommon.ShowError("Error reading settings file: " + fileName + "\r\n" + e.ToString(),
                        "NSSettings->Load");
                try { reader.Close(); }
                catch (Exception) { }
                return false;
            }
            #endregion for reading
            return res;
        }
        #endregion save/load
    }
}
