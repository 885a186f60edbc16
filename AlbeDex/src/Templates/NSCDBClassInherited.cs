using System.Linq;

namespace AlbeDex.Templates
{
    //rename to something meaningful for your objevt like : public class UserData : NSCDBClass
    public class NSCDBClassInherited: NSCDBClass
    {
        //Define properties and method 
        //it is advised that you create one of these classes based on one table, 
        //further you can define some properties to calculate some selected data from database
        //you don't need to define any member , you can bet them after load if you have proper sql query to calculat them

        #region Generate proper Connection string, database and table name
        public override string ConnectionString
        {
            // Read from Settings on each access, so a connection string loaded from Settings.xml
            // takes effect without rebuilding the object.
            get { return Settings.ConnectionString; }
        }

        public override string TableName
        {
            // The table and key column must match the database schema; a rename in the database
            // needs a change here.
            get { return "dbuserstest2"; }
        }
        #endregion
        protected override string idField
        {
            get
            {
                return "personid";
            }
        }

        /// <summary>
        /// When Settings.DebugCommonLoadSave is true, data errors raise exceptions instead of being
        /// absorbed.
        /// </summary>
        protected override bool debugCommonLoadSave
        {
            get
            {
                return Settings.DebugCommonLoadSave;
            }
        }
        #region Own Methods If you need more flexible Load and Save
        /// <summary>
        /// When multi is true, further rows are read with LoadNext.
        /// </summary>
        public bool Load(string cond, bool multi)
        {
            return CommonLoad(cond, multi);
        }
        public bool LoadNext()
        {
            return CommonLoadNext(); 
        }

        public bool Save()
        {
            return CommonSave();
        }

        #endregion

    }
}
