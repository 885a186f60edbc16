using System.Collections;
using System.Collections.Generic;

namespace AlbeDex
{
    /// <summary>
    /// What NSCDBClass2 keeps for each of its subclasses: connection, table, key column, the
    /// column lists read from the table's schema and the handlers given to SetHandlers.
    /// </summary>
    internal class NSDBClassInternal
    {
        public string connectionString = "";
        public string tableName = "";
        public string _idField = "";
        public string orgTableName = "";
        public string allFields = "";
        public string nonBlobFields = "";
        public string blobFields = "";
        public Hashtable dbfields = null; //column name -> signed 1-based column index, negative when the column is read only.
        public Hashtable dbnonblobfields = null; //same as dbfields, but only for non blob columns, indexed among them.
        public bool isIDReadOnly = false;
        public bool initialized = false;
        public List<NSObjectModified> OnNew = new List<NSObjectModified>();
        public List<NSObjectModified> OnEdit = new List<NSObjectModified>();
        public List<NSObjectModified> OnDelete = new List<NSObjectModified>();
    }
}
