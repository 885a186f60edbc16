using System;

namespace AlbeDex.Templates
{
    //change Class2 to your custom classname
    public class NSCDBClass2Inherited : NSCDBClass2
    {
        #region Own Classes
        //new class to be derived and type it for static main private members to act diffrent for different derived classes
        private static System.Type thisType = typeof(NSCDBClass2Inherited);
        //Static functions are not inherited, so to get own we have to define them
        public static void Initialize(string connectionString, string tableName, string idField)
        {
            Initialize(thisType, connectionString, tableName, idField);
        }
        public static bool Delete(int id)
        {
            return Delete(id, thisType);
        }
        public static bool Delete(string SqlCondition)
        {
            return Delete(SqlCondition, thisType);
        }
        public override void MakeEmpty()
        {
        }
        #endregion
        #region hiding some base members to have differnet version for this class
        /// <summary>
        /// Private here, so callers outside this class do not see this version of NonBlobFields.
        /// </summary>
        private static string NonBlobFields
        {
            get
            {
                return NSCDBClass2.GetNonBlobFields(thisType);
            }
        }
        /// <summary>
        /// "new" hides the base static member, so the value is stored per thisType and derived
        /// classes keep separate settings.
        /// </summary>
        public static new string ConnectionString
        {
            get
            {
                return NSCDBClass2.GetConnectionString(thisType);
            }
            set
            {
                NSCDBClass2.SetConnectionString(thisType, value);
            }
        }
        /// <summary>
        /// The table name is stored per thisType in the base, so two derived classes can map to
        /// different tables.
        /// </summary>
        public static new string TableName
        {
            get
            {
                return NSCDBClass2.GetTableName(thisType);
            }
            set
            {
                NSCDBClass2.SetTableName(thisType, value);
            }
        }
        /// <summary>
        /// The key column name is kept per thisType the same way as the table name.
        /// </summary>
        public static new string idField
        {
            get
            {
                return NSCDBClass2.getidField(thisType);
            }
            set
            {
                NSCDBClass2.SetidField(thisType, value);
            }
        }
        #endregion
    }
}
