/*
 * Keeps the list of company database instances in Instances.xml beside the executable, written as
 * JSON, behind a lazily created singleton. The constructor loads the list and uses an empty one
 * when the file is missing or unreadable. AddInstance, RemoveInstance and UpdateName each write
 * the whole list back through Save. Each clInstance keeps a connection string with a password
 * placeholder. GetConnectionString can change the database name and fill in the password, and
 * PrevYears uses it to open sibling databases named after this one with an underscore suffix.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using AlbeDex;
using System.Security.AccessControl;


namespace SyreVan
{
    public class clInstance
    {
        public string yearComment { get; private set;  }
        public string yearName { get; set; }
        public string Name;
        public string ConnStr;
        /// <summary>
        /// Parses a lower-cased, space-stripped copy with ';' appended so the last key is also
        /// terminated. For example, "Server=x; Database=Acc" becomes "server=x;database=acc;" and
        /// yields "acc". "database=" is checked before "initialcatalog=", and with neither key the
        /// result is empty.
        /// </summary>
        public string DBName
        {
            get
            {
                string s = ConnStr.ToLower().Replace(" ", "") + ";";
                if (s.Contains("database="))
                {
                    return s.Substring(s.IndexOf("database=") + 9, s.IndexOf(';', s.IndexOf("database=")) - s.IndexOf("database=") - 9);
                }
                if (s.Contains("initialcatalog="))
                {
                    return s.Substring(s.IndexOf("initialcatalog=") + 15, s.IndexOf(';', s.IndexOf("initialcatalog=")) - s.IndexOf("initialcatalog=") - 15);
                }
                return "";
            }
        }
        public int Id;
        public bool IsDefault;
        private List<clInstance> prevYears;
        /// <summary>
        /// Replacing the name works on a lower-cased copy, so the returned string is lower case
        /// whenever newDbName is given. addePassword fills in the "%%%%%" placeholder.
        /// </summary>
        public string GetConnectionString(string newDbName, bool addePassword)
        {
            var s = ConnStr;
            if (newDbName != null)
            {
                s = s.ToLower().Replace(DBName.ToLower(), newDbName);
            }
            if (addePassword)
            { 
                s = s.Replace("%%%%%", AccountantSettings.DBPassword); 
            }
            return s;
        }
        /// <summary>
        /// Built once per object and cached in prevYears. Master is asked for databases named this
        /// name plus a literal underscore ([_] escapes the LIKE wildcard), sorted by name
        /// descending. Each one is then opened to read yearName and yearComment from the first row
        /// of dbcompany, with Ids 1, 2, ... given in that order.
        /// </summary>
        public List<clInstance> PrevYears()
        {
            if (prevYears == null)
            {
                prevYears = new List<clInstance>();
                DataTable t = NSCCommon.RunSqlQuery(GetConnectionString("master", true),
                string.Format("SELECT sd.name FROM master.sys.databases sd WHERE sd.name like'{0}[_]%' order by name desc ", DBName.Replace("'", "''")))
                .Tables[0];
                int i = 1;
                foreach (DataRow item in t.Rows)
                {
                    Application.DoEvents();
                    var s = GetConnectionString(item[0].ToString(), true);
                    DataRow row = NSCCommon.RunSqlQuery(s,"select yearName, yearComment from dbcompany ").Tables[0].Rows[0];
                    prevYears.Add(new clInstance() { Id = i++, ConnStr = s, Name = Name, yearName = row[0].ToString(), yearComment = row[1].ToString() });
                    Application.DoEvents();
                }
            }
            return prevYears;
        }
        public clInstance LastYear()
        {
            // Needs at least one earlier-year database. The first entry is the highest name in
            // descending order.
            return PrevYears()[0];
        }
    }

    public class clInstances
    {
        private static clInstances instance;

        public static clInstances Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new clInstances();
                }
                return instance;
            }
        }

        private clInstances()
        {
            path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Instances.xml");
            ser = new JavaScriptSerializer();
            // Any read or parse failure is swallowed, which leaves Instances null so that the
            // check below starts an empty list.
            try
            {
                if (File.Exists(path))
                {
                    var reader = new System.IO.StreamReader(path);
                    Instances = ser.Deserialize<List<clInstance>>(reader.ReadToEnd());
                    reader.Close();
                }
            }
            catch (System.Exception)
            {
            }

            if (Instances == null)
            {
                Instances = new List<clInstance>();
            }
        }
        public void Validate()
        {
        }

        private string path;

        public List<clInstance> Instances;
        private JavaScriptSerializer ser;
        public void Save()
        {
            ser = new JavaScriptSerializer();
            var writer = new System.IO.StreamWriter(path);
            writer.Write(ser.Serialize(Instances));
            writer.Close();
        }
        public clInstance CommandLineOrDefaultInstance
        {
            get
            {
                int instanceId;
                // Matches "instanceid=" in any case. For example, "InstanceId=3" selects Id 3. If
                // the argument is absent, not a number or matches nothing, the first IsDefault
                // instance is used, and null is returned when there is none.
                int inx = Array.FindIndex(Environment.GetCommandLineArgs(), a => a.ToLower().StartsWith("instanceid="));
                clInstance ins;
                if (inx >= 0 && int.TryParse(Environment.GetCommandLineArgs()[inx].Substring("instanceid=".Length), out instanceId))
                {
                    ins = Instances.Find(I => I.Id == instanceId);
                    if (ins != null)
                    {
                        return ins;
                    }
                }

                ins = Instances.Find(I => I.IsDefault);
                if (ins != null)
                {
                    return ins;
                }
                return null;
            }
        }
        public int AddInstance(string companyName, string connString)
        {
            int maxId = 0;
            // The new Id is one above the largest existing Id. With Ids 1, 4 and 2 the new one is
            // 5, and with an empty list it is 1.
            Instances.ForEach(I => maxId = maxId > I.Id ? maxId : I.Id);
            maxId++;
            Instances.Add(new clInstance() { Id = maxId, IsDefault = false, Name = companyName, ConnStr = connString });
            Save();
            return maxId;
        }
        public void RemoveInstance(int id)
        {
            Instances.RemoveAll(I => I.Id == id);
            Save();
        }
        public void UpdateName(int id, string name)
        {
            Instances.Find(I => I.Id == id).Name = name;
            Save();
        }
    }
}
