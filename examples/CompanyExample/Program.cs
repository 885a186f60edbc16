// Example for the AlbeDex library and the SyreVan classes: creates a company database, adds it to
// Instances.xml and saves and loads one record through a record class made on the Templates pattern.
//
//   mono CompanyExample.exe "<connection string to the server's master database>" <folder for the database files>
using System;
using System.IO;
using AlbeDex;
using SyreVan;
using SyreVan.classes;

namespace CompanyExample
{
    /// <summary>A department of the company database, on the pattern of Templates.NSCDBClassInherited.</summary>
    public class Department : NSCDBClass
    {
        public static string connectionString;

        public int id;
        public string Name;
        public string NickName;
        public string Comment;

        public override string ConnectionString { get { return connectionString; } }
        public override string TableName { get { return "dbDepartment"; } }
        protected override string idField { get { return "id"; } }
        protected override bool debugCommonLoadSave { get { return false; } }

        public bool Load(int id) { return CommonLoad(id); }
        public bool Save() { return CommonSave(); }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            NSCCommon.DontShowErrors = true;
            string master = args[0];
            string folder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(folder);
            string db = "Example" + DateTime.Now.ToString("yyyyMMddHHmmss");

            clCreateDB.CreateDBandPopulate(master, db, Path.Combine(folder, db), "Example company");
            string connectionString = master.Replace("master", db);
            int instance = clInstances.Instance.AddInstance("Example company", connectionString);
            Console.WriteLine("Company database " + db + " created and added to Instances.xml as instance " + instance + ".");

            Department.connectionString = connectionString;
            Department sales = new Department { Name = "Sales", NickName = "S", Comment = "saved by the example" };
            sales.Save();
            Department loaded = new Department();
            loaded.Load(sales.id);
            Console.WriteLine("Loaded back: department " + loaded.id + ", " + loaded.Name + " (" + loaded.NickName + "), " + loaded.Comment);

            foreach (string error in NSCCommon.Errors)
                Console.Error.WriteLine(error);
            return NSCCommon.Errors.Count == 0 && loaded.Name == "Sales" ? 0 : 1;
        }
    }
}
