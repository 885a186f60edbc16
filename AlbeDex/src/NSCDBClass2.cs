using System;

using System.Collections.Generic;

using System.Text;

using System.Windows.Forms;

using System.IO;

using System.Data;

using System.Data.SqlClient;

using System.Reflection;
using System.Drawing;


using AlbeDex;
using System.Data.OleDb; 
using System.Collections;
using System.Web.Script.Serialization;



namespace AlbeDex
{
    #region DBClass Primary

    /// <summary>
    /// This is the common functionality for all database classes
    /// </summary>
    ///  <example>  
    /// This sample shows a typical implementation:
    /// <code>
    /// public class CParentAge : NSCDBClass2
    ///    {
    ///    static public readonly string sqlConnectionString = "SERVER=(local);DATABASE=SampleDb;UID=user;PWD=<password>;";
    ///    static public readonly string myTableName = "ParentAge";
    ///    static public readonly string idFieldName = "ParentAgeID";

    ///    public int ParentAgeID;
    ///    public int AutomationWebID;
    ///    public decimal maximumAge;
    ///    public bool selected;
    ///    public string filename;
        
    ///    /// <summary>
    ///    /// This function is will be called by the constructor (This simulates, the very old VB6-like WITH construct)
    ///    /// This function declares all the "public" fields together with their coresponding db fields
    ///    /// Note that, all the fields of the clas will be tested whether it has a correesponding db field.
    ///    /// For fields that doesnt appear in the allTableRealFields and allTableVirtualFields will be switched 
    ///    /// to local variables.
    ///    /// 
    ///    /// The  table's real fields: these are fields with not more than 4000 chars. 
    ///    /// The  table's virtual fields: these are fields with more than 4000 chars.
    ///    /// </summary>
    ///    public override void MakeEmpty()
    ///    {
    ///        MakeEmpty_Common(AppDomain.CurrentDomain.BaseDirectory);
    ///    }

    ///    /// <summary>
    ///    /// This is the actual MakeEmpty
    ///    /// </summary>
    ///    public void MakeEmpty_Common(string SetupPath)
    ///    {
    ///        ParentAgeID = 0;
    ///        AutomationWebID = 0;
    ///        maximumAge = 0;
    ///        selected = false;
    ///        filename = "";
    ///    }

    ///    /// <summary>
    ///    /// The constructor
    ///    /// </summary>
    ///    public CParentAge()
    ///    {

    ///        base.OnDelete += new NSObjectModified(CParentAge_OnDelete);

    ///        if (sqlConnectionString == "")
    ///            return;
    ///        MakeEmpty();
    ///    }

    ///    /// <summary>
    ///    /// This event handler, will be called when ever, a job post is deleted
    ///    /// </summary>
    ///    /// <param name="id"></param>
    ///    void CParentAge_OnDelete(int id)
    ///    {
    ///        NSCCommon.ShowError(id);
    ///        ///Deal with what ever is relevant to a deletion of this class.
    ///    }

    ///    #region Other Private Variables

    ///    /// <summary>
        
    ///    /// </summary>
    ///    private bool selected = false;
    ///    #endregion

    ///    #region Other Public Variables

    ///    public bool Selected
    ///    {
    ///        get { return selected; }
    ///        set { selected = value; }
    ///    }

    ///    #endregion
    /// }

    /// </code>
    /// </example>


    public abstract class NSCDBClass2
    {
        #region Variables
        public readonly static int TIMEOUT = 120;
        private static Dictionary<Type, NSDBClassInternal> internals = null;
        private static string tmpConnectionString = null; 
        protected SqlConnection Connection;
        protected SqlTransaction Transaction;
      
        #endregion


       #region Pure Abstract Functions
        /// <summary>
        /// This will assign initial values to all class's fields having DB columns.
        /// This function should NOT be called directly. It will be called by the constructor (This simulates, the very old VB6-like WITH construct).
        /// This function declares all the "public" fields together with their coresponding db fields
        /// Note that, all the fields of the clas will be tested whether it has a correesponding db field.
        /// For fields that do not appear in the allTableRealFields and allTableVirtualFields will be switched 
        /// to local variables.
        /// The  table's real fields: these are fields with not more than 8000 chars(real length depends on MSCrosoft Sql Server Version).
        /// The  table's virtual fields: these are fields with more than real sizes.
        /// Note: Since by default reading of real fields are fast, but the reading of virtual fields degrade the performance hence, 
        /// values corresponding to virtual fields are not loaded by default.
        /// </summary>
        public abstract void MakeEmpty();

        #endregion

        /// <summary>
        /// This is first function to be called by the subclasses
        /// </summary>
        /// <param name="type">The type of the derived class</param>
        /// <param name="connectionString"></param>
        /// <param name="tableName"></param>
        /// <param name="idField"></param>
        protected static void Initialize(Type type,  string connectionString, string tableName, string idField)
        {
            if (!internals.ContainsKey(type))
            {
                internals.Add (type,new  NSDBClassInternal());
            }
            NSDBClassInternal inte = internals[type];

            inte.connectionString = connectionString;
            inte.tableName = tableName;
            inte._idField = idField;

            getFields(inte);
            inte.initialized = true;
        }
        static NSCDBClass2()
        {
            internals = new Dictionary<Type, NSDBClassInternal>();
        }


        
        private SqlConnection conn = null;
        private SqlDataReader dr = null;

       
        
        /// <summary>
        /// This constructor will be invoked when ever class is initiated
        /// </summary>
        protected  NSCDBClass2() 
		{

            if (!internals[GetType()].initialized)
                throw new Exception("Class not initialized yet");
            MakeEmpty();
           Type type = GetType();
            foreach (NSObjectModified d in internals[type].OnNew)
                OnNew += d;
            foreach (NSObjectModified d in internals[type].OnEdit)
                OnEdit += d;
            foreach (NSObjectModified d in internals[type].OnDelete)
                OnDelete += d;
		}

        /// <summary>
        /// An event, which is fired when a new object is saved to the database.
        /// </summary>
        protected event NSObjectModified OnNew;
        protected event NSObjectModified OnEdit;
        protected event NSObjectModified OnDelete;


        public void FireOnNew(int id)
        {
            if (OnNew != null)
                OnNew(id);
        }

        public void FireOnEdit(int id)
        {
            if (OnEdit != null)
                OnEdit(id);
        }
        public void FireOnDelete(int id)
        {
            if (OnDelete != null)
                OnDelete(id);
        }

        public static void SetHandlers(Type type,NSObjectModified onNew, NSObjectModified onEdit, NSObjectModified onDelete)
        {
            if (!internals.ContainsKey(type))
            {
                internals.Add(type, new NSDBClassInternal());
            }
            NSDBClassInternal inte = internals[type];
            inte.OnNew.Add(onNew);
            inte.OnEdit.Add(onEdit);
            inte.OnDelete.Add(onDelete);
        }

        public string NonBlobFields
        {
            get 
            {
                string s = GetNonBlobFields(GetType());
                if (TableName != internals[GetType()].orgTableName)
                    s = s.Replace(internals[GetType()].orgTableName, TableName);
                if (HasSerializedfields)
                    s += ",serializedProps ";
                return s;
            }
        }

        public static string GetNonBlobFields(Type type)
        {
            try
            {
                if (internals[type].tableName != internals[type].orgTableName)
                    return internals[type].nonBlobFields.Replace(internals[type].orgTableName, internals[type].tableName);
                else
                    return internals[type].nonBlobFields;
            }
            catch (Exception)
            {
                return "";
            }
        }


        public static string GetConnectionString(Type type)
        {
            return internals[type].connectionString;
        }
        public static void SetConnectionString(Type type, string value)
        {
            internals[type].connectionString = value;
            getFields(internals[type]);
        }
        public static void SetTmpConnectionString(string conn)
        {
            tmpConnectionString = conn;
        }

        /// <summary>
        /// Connection path
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return tmpConnectionString != null ? tmpConnectionString :  GetConnectionString(GetType());
            }
            set
            {
                SetConnectionString(GetType(),value);
            }
        }
        public static string GetTableName(Type type)
        {
            return internals[type].tableName;
        }
        public static void SetTableName(Type type, string value)
        {
            internals[type].tableName = value;
            getFields(internals[type]);
        }
        /// <summary>
        /// Table name
        /// </summary>
        public virtual string TableName
        {
            get
            {
                return GetTableName(GetType());
            }
            set
            {
                SetTableName(GetType(), value);
            }
        }

        public static string getidField(Type type)
        {
            return internals[type]._idField;
        }

        public static void SetidField(Type type, string value)
        {
            internals[type]._idField = value;
            getFields(internals[type]);
        }
        /// <summary>
        /// The name of field ID in the Table Schema
        /// </summary>
        protected  string idField
        {
            get 
            {
                return getidField(GetType());
            }
            set 
            {
                SetidField(GetType(), value);
            }
        }
        /// <summary>
        /// Retreives the value of the id field
        /// </summary>
        private int idValue
        {
            get 
            {
                Type type = this.GetType();

                FieldInfo fi = type.GetField(idField, BindingFlags.NonPublic | BindingFlags.Instance  | BindingFlags.Public);
                if (fi == null)
                {
                    NSCCommon.ShowError("Cannot get the id field", "NSCDBClass.idValue");
                    return 0;
                }
                return (int)(fi.GetValue(this));
                
            }
            set 
            {
                Type type = this.GetType();

                FieldInfo fi = type.GetField(idField, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                if (fi == null)
                {
                    NSCCommon.ShowError("Cannot get set id field", "NSCDBClass.idValue");
                    return;             
                }
                fi.SetValue(this, value);

            }
        }
        /// <summary>
        /// Generates a string that can be used in generating SQl statements trying to put a database value corresponding to the given parameter
        /// </summary>
        /// It returns the formated str of o
        /// <param name="o"></param>
        /// <returns></returns>
        private string DBValue(object o)
        {
            if (o==null)
                return "''";
            else if (o is bool)
                return (bool)o ? "'1'": "'0'";
            else if (o is System.Enum)
                return "'"  + ((int)o).ToString() +  "'";

            else if (o is System.DateTime)
                return "'" + ((DateTime)o).ToString("MM/dd/yyyy HH:mm:ss") + "'";
                
            else
            {
                string str = o.ToString();
                str = str.Replace("'", "''");
                if (o is string)
                    return "N'" + str + "'";
                else
                    return "'" + str + "'";
            }
        }


        /// <summary>
        /// Returns the given column name as it can be placed in a sql statement.
        /// Names of the table's columns are returned as they are, any other name is quoted as an identifier.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private string ColumnName(string fieldName)
        {
            string name = fieldName == null ? "" : fieldName.Trim();
            NSDBClassInternal inte = internals[GetType()];
            if (inte.dbfields != null && inte.dbfields.Contains(name.ToLower()))
                return name;
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Load the contents which is in the current position pointed by the reader (dr)
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="mf"></param>
        private void loadFields(SqlDataReader dr, FieldInfo[] mf)
        {
            for (int i = 0; i <= mf.Length - 1; i++)
            {
            
                if (internals[GetType()].dbnonblobfields.Contains(mf[i].Name.ToLower()))
                {
                    int index = Math.Abs((int)(internals[GetType()].dbnonblobfields[mf[i].Name.ToLower()])) - 1;
                    object o = dr.GetValue(index);
                    if (o == DBNull.Value)
                    {
                        if (mf[i].FieldType.Name == "String")
                            o = "";
                        else
                            o = mf[i].FieldType.IsValueType ? Activator.CreateInstance(mf[i].FieldType) : null;
                    }
                    if (mf[i].FieldType == typeof(decimal))
                        o = decimal.Parse(o.ToString());
                    mf[i].SetValue(this, o);
                }
            }
            if (HasSerializedfields)
            {
                int index = dr.FieldCount-1;
                object o = dr.GetValue(index);
                if (o == DBNull.Value)
                    o = "";
                Deserialize(o.ToString());
            }
        }

        
        /// <summary>
        /// Read the table schema and put its info in the tableFields hash table along with
        /// converting the names to lower cases
        /// 
        /// </summary>
        private static void getFields(NSDBClassInternal inte)
        {
            if (inte.connectionString.Trim() == "")
                return;
            SqlConnection conn = null;
            SqlCommand cmd = null;
            SqlDataReader dr = null;
            try
            {
                conn = NSCCommon.OpenSQLConnection(inte.connectionString);
                cmd = new SqlCommand("select top 0 * from " + inte.tableName, conn);
                cmd.CommandTimeout = TIMEOUT;
                dr = cmd.ExecuteReader(CommandBehavior.SingleRow);

                getFields(dr, inte);
            }
            catch (System.Exception)
            {
                NSCCommon.ShowError("عدم دسترسی به دسترسی به ستون های جدول " + inte.tableName, "خطا در برقراری بانک های اطلاعاتی");
            }
            finally
            {
                NSCCommon.CloseSQLConnection(ref conn);
                try
                {
                    dr.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        

        /// <summary>
        /// Read the data reader's schema table and put its info in the tableFields hash table along with
        /// converting the names to lower cases
        /// 
        /// </summary>
        private static void getFields(SqlDataReader dr, NSDBClassInternal inte)
        {

            /// 'AllTableFields' contains all table's field
            inte.orgTableName = inte.tableName;
         
            Hashtable tableFieldsLocal = new Hashtable();
            inte.allFields = "";/// 'AllTableFields' contains all table's field
            inte.nonBlobFields = "";
            inte.blobFields = "";
            
            DataTable Schema_Table = dr.GetSchemaTable();
            int nonblobcounter = 0;
            Hashtable tableFieldsLocal2 = new Hashtable();

            for (int i = 0; i <= dr.FieldCount - 1; i++)
            {
                tableFieldsLocal.Add(dr.GetName(i).ToLower(), ((bool)(Schema_Table.Rows[i]["IsReadOnly"]) ? -1 : 1) * (i + 1));
                if (dr.GetName(i).ToLower() == inte._idField.ToLower())
                    inte.isIDReadOnly = (bool)(Schema_Table.Rows[i]["IsReadOnly"]);
                if (inte.allFields != "")
                    inte.allFields += ", ";
                inte.allFields += dr.GetName(i);



                if (!(bool)(Schema_Table.Rows[i]["IsLong"]))
                {
                    if (inte.nonBlobFields != "")
                        inte.nonBlobFields += ", ";
                    inte.nonBlobFields += inte.tableName + "." + dr.GetName(i);
                    tableFieldsLocal2.Add(dr.GetName(i).ToLower(), ((bool)(Schema_Table.Rows[i]["IsReadOnly"]) ? -1 : 1) * (nonblobcounter + 1));
                    nonblobcounter += 1;
                }
                else
                {
                    if (inte.blobFields != "")
                        inte.blobFields += ", ";
                    inte.blobFields += dr.GetName(i);
                }
            }


            inte.allFields = " " + inte.allFields + " ";
            inte.nonBlobFields = " " + inte.nonBlobFields + " ";

            inte.dbfields = tableFieldsLocal;
            inte.dbnonblobfields = tableFieldsLocal2;
        }


        /// <summary>
        /// This will return a sql type from a c# var type
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        private string sqlType(string typeName)
        {
            string[,] types = new string[,] {{"int", "int"}
			, {"int32", "int"}
			, {"int64", "BigInt"}
			, {"char", "char"}
			, {"datetime", "datetime"}
			, {"decimal", "decimal"}
			, {"float", "float"}
			, {"string", "nvarchar"}
			, {"double", "numeric"}
			, {"bool", "bit"}
			, {"boolean", "bit"}};

            string lowerTypeName = typeName.ToLower();
            for (int i = 0; i <= types.GetUpperBound(0); i++)
            {
                if (lowerTypeName == types[i, 0])
                {
                    return types[i, 1];
                }
            }
            NSCCommon.ShowError("Unknown corresponding data type for type '" + typeName + "'. Assuming 'int'", "NSCDBClass.sqlType");
            return "int";
        }

        /// <summary>
        /// This function will intialize a transaction for the subsequent requests.
        /// 
        /// </summary>
        /// <param name="isolationLevel"></param>
        /// <param name="MessageHandler">The Message event handler of the connection</param>
        public bool InitTransaction(IsolationLevel isolationLevel, SqlInfoMessageEventHandler MessageHandler)
        {
            Transaction = null;
            Connection = NSCCommon.OpenSQLConnection(ConnectionString);
            if (Connection == null)
                return false;
            Transaction = Connection.BeginTransaction(isolationLevel);
            this.MessageHandler = MessageHandler;
            if (MessageHandler != null)
                Connection.InfoMessage += MessageHandler;
            return true;
        }

        public void SetTransaction(SqlConnection conn, SqlTransaction trans, NSCDBErrorHandler errorHandler)
        {
            if (Connection != conn)
                Connection = conn;
            if (Transaction != trans)
                Transaction = trans;
            if (this.ErrorHandler != errorHandler)
                this.ErrorHandler = errorHandler;
        }
        #region Errors


        public enum NSCDBAction { Save, Load, Delete, RunQuery, RunNonQuery }
        public delegate void NSCDBErrorHandler (NSCDBClass2 sender, NSCDBAction action, string orgError, string fullError, string command, string title, Exception exception);
        public NSCDBErrorHandler ErrorHandler;
        protected SqlInfoMessageEventHandler MessageHandler;

        #endregion

        #region Create Table

        /// <summary>
        /// This will create a simple table in the server, 
        /// The user will tell what connection to open and what table name to use
        /// The user will have to customize it after creation
        /// Be carefull with limit of 4000 char in nchar and 8000 in char
        /// </summary>
        /// <returns>Return the actual string to be executed</returns>
        public string CreateTable()
        {
            SqlConnection conn = null;
            SqlCommand cmd = null;
            string sql = " Create Table " + TableName + " ( ";
            Type type = this.GetType();



            FieldInfo[] mf = Array.FindAll(type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public), f => f.DeclaringType != typeof(NSCDBClass2));
            string stype = "";
            for (int i = 0; i <= mf.Length - 1; i++)
            {
                if (i > 0)
                {
                    sql += ", ";
                }

                stype = sqlType(mf[i].FieldType.Name);

                sql += "[" + mf[i].Name + "] [" + stype + "]";

                if (stype.ToLower().IndexOf("char") != -1)
                {
                    sql += " (100) ";
                }

                if (mf[i].Name == idField)
                {
                    sql += " IDENTITY ";
                }


            }

            sql += ") on [primary]";
            try
            {
                conn = NSCCommon.OpenSQLConnection(ConnectionString);
                cmd = new SqlCommand(sql, conn);
                cmd.CommandTimeout = TIMEOUT;

                int affectedRows = cmd.ExecuteNonQuery();


                if (affectedRows == 0)
                {
                    NSCCommon.ShowError("Expecting atleast 1 affected rows while reported: 0", "CreateTable: Error creating table " + TableName);
                }
                else
                {
                    NSCCommon.ShowError("A simple table named " + TableName + " created successfully!\r\n Modify this table for exact needs!", "CreateTable");
                }
            }
            catch (System.Exception)
            {
                NSCCommon.ShowError("عدم دسترسی به دسترسی به ستون های جدول " + TableName, "خطا در برقراری بانک های اطلاعاتی");
            }
            finally
            {
                NSCCommon.CloseSQLConnection(ref conn);
            }


            return sql;
        }
        #endregion

        #region Load Functions


        /// <summary>
        /// Load the instaance with the data which match a condition
        /// </summary>
        /// <param name="SqlCondition">The WHERE (and other optionals) clause of the statement</param>
        /// <param name="sqlParams">The same as SqlParameters</param>
        /// <returns></returns>
        public virtual bool Load(string SqlCondition, SqlParameter[] sqlParams)
        {
            return Load(SqlCondition, sqlParams,false);
        }

        /// <summary>
        /// Loads the object by its ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual bool Load(int id)
        {
            return Load(" where " + TableName + "." + idField + " = " + id.ToString(), null, false);
        }


        /// <summary>
        /// Load the instaance with the data which match a condition
        /// </summary>
        /// <param name="SqlCondition">The WHERE (and other optionals) clause of the statement</param>
        /// <param name="SqlParameters">
        /// An array of the sql parameters which are sent with the query. 
        /// For more information refer to the static function GetParameter in the base class 
        /// An example of a calling statement:
        ///     Load("where id = @id and name = @name",
        ///     new SqlParameter[] {NSCDBClass.GetParameter("id", 123),
        ///                         NSCDBClass.GetParameter("name","sample")});
        /// </param>
        /// <param name="multi">Read too many records. Call function LoadNext to load one record at a time.
        /// Failure to call LoadNext consequently, will impose severe memory leaks!.
        /// Parameter multi has no impiacations on the network traffic, regardless of its value, all items which match the given condition
        /// will be transferd. The only result is that data will be loaded progressively with LoadNext
        /// </param>
        /// <returns></returns>
        public virtual bool Load(string SqlCondition, SqlParameter[] SqlParameters, bool multi)
        {
            return Load(SqlCondition, SqlParameters, multi, false);
        }

        /// <summary>
        /// Load the instaance with the data which match a condition
        /// </summary>
        /// <param name="SqlCondition">The WHERE (and other optionals) clause of the statement</param>
        /// <param name="SqlParameters">
        /// An array of the sql parameters which are sent with the query. 
        /// For more information refer to the static function GetParameter in the base class 
        /// An example of a calling statement:
        ///     Load("where id = @id and name = @name",
        ///     new SqlParameter[] {NSCDBClass.GetParameter("id", 123),
        ///                         NSCDBClass.GetParameter("name","sample")});
        /// </param>
        /// <param name="multi">Read too many records. Call function LoadNext to load one record at a time.
        /// Failure to call LoadNext consequently, will impose severe memory leaks!.
        /// Parameter multi has no impiacations on the network traffic, regardless of its value, all items which match the given condition
        /// will be transferd. The only result is that data will be loaded progressively with LoadNext
        /// </param>
        /// <param name="distinct">
        ///  Apply distinct to query
        /// </param>
        /// <returns></returns>
        public virtual bool Load(string SqlCondition, SqlParameter[] SqlParameters, bool multi,bool distinct)
        {
            return Load(SqlCondition, SqlParameters, multi, distinct, false);
        }

            /// <summary>
            /// Load the instaance with the data which match a condition
            /// </summary>
            /// <param name="SqlCondition">The WHERE (and other optionals) clause of the statement</param>
            /// <param name="SqlParameters">
            /// An array of the sql parameters which are sent with the query. 
            /// For more information refer to the static function GetParameter in the base class 
            /// An example of a calling statement:
            ///     Load("where id = @id and name = @name",
            ///     new SqlParameter[] {NSCDBClass.GetParameter("id", 123),
            ///                         NSCDBClass.GetParameter("name","sample")});
            /// </param>
            /// <param name="multi">Read too many records. Call function LoadNext to load one record at a time.
            /// Failure to call LoadNext consequently, will impose severe memory leaks!.
            /// Parameter multi has no impiacations on the network traffic, regardless of its value, all items which match the given condition
            /// will be transferd. The only result is that data will be loaded progressively with LoadNext
            /// </param>
            /// <param name="distinct">
            ///  Apply distinct to query
            /// </param>
            /// <param name="leaveConnectionOpen">
            /// Leave the connection open after LoadNext is ended (usually while user doesnt call EndLoad)
            ///  By default the connection is left closed 
            /// </param>
            /// <returns></returns>
        public virtual bool Load(string SqlCondition, SqlParameter[] SqlParameters, bool multi, bool distinct, bool leaveConnectionOpen)
        {
            if (BeforeLoad != null)
            {
                NSBeforeModifyEventArgs args = new NSBeforeModifyEventArgs();
                BeforeLoad(this, args);
                if (args.Cancel)
                    return false;
            }
            MakeEmpty();
            bool loaded = false;
            Type type = this.GetType();

            //The first time the code executes, if we previoulsy wasa a multi load,
            // after loading too many records, the conn will not be closed, also, we would leave the reader open to.
            // so we need to clean tham up
            if (conn != null)
            {
                if (!leaveConnectionOpen && conn != Connection)
                    NSCCommon.CloseSQLConnection(ref this.conn);
                try
                {
                    dr.Close();
                }
                catch (Exception)
                {
                }
                dr = null;
            }
            if (conn == null)
            {
                conn = Connection;
                if (conn == null)
                    conn = NSCCommon.OpenSQLConnection(ConnectionString);
            }

            if (conn == null)
                loaded = false;

            SqlCommand cmd = new SqlCommand("select " +
                (distinct ? " distinct": "") 
                + NonBlobFields 
                + " from "      +  TableName + " " + SqlCondition, conn, Transaction);
            cmd.CommandTimeout = TIMEOUT;
            cmd.Parameters.Clear();
            if (SqlParameters != null)
                cmd.Parameters.AddRange(SqlParameters);
            dr = null;
            try
            {
                dr = cmd.ExecuteReader(multi ? CommandBehavior.Default : CommandBehavior.SingleRow);
                FieldInfo[] mf = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                if (dr.Read())
                {
                    loadFields(dr, mf);
                    loaded = true;
                }

                if (!multi || !loaded)
                {
                    dr.Close();
                    dr = null;
                }

            }
            catch (Exception ex)
            {
                HandleError(ex.Message, ex.ToString() + cmd.CommandText, "CommonLoad1: Error loading from " + TableName,"",  NSCDBAction.Load, ex);
            }


            //If load is a single shot or found no row, always close the connection after loading
            if (!multi || !loaded)
            {
                if (!leaveConnectionOpen && Connection == null)
                    NSCCommon.CloseSQLConnection(ref this.conn);
            }
            if (loaded)
                if (OnLoaded != null)
                    OnLoaded(this, null);
            return loaded;
        }

        public void EndMultiLoad()
        {
            if (Connection == null)
                NSCCommon.CloseSQLConnection(ref this.conn);
            try
            {
                dr.Close();
            }
            catch (Exception)
            {
            }
            dr = null;

        }

        /// <summary>
        /// <para>Loads the data reader based on the query. However since the schema of the returned fields won't be the 
        /// schame of the objects, you may do what ever you like, but changing the properties and save the record</para>
        /// <para>ALL PORPERTIES OF OBJECT WOULD RESET AND SAVE WILL BRING INCONSISTANT DATA!!!</para>
        /// </summary>
        /// <param name="SelectTemplate">{0} should be replaced by select distincts if needed, and {1} with the table name. Fo example, select {0} from {1}</param>
        /// <param name="SqlParameters"></param>
        /// <returns></returns>
        public virtual SqlDataReader GetDataReader(string SelectTemplate, SqlParameter[] SqlParameters)
        {
            SqlConnection conn = NSCCommon.OpenSQLConnection(ConnectionString);
            if (conn == null)
                return null;
            SqlCommand cmd = new SqlCommand(string.Format( SelectTemplate, NonBlobFields, TableName) , conn, Transaction);
            cmd.Parameters.Clear();
            cmd.CommandTimeout = TIMEOUT;
            if (SqlParameters != null)
                cmd.Parameters.AddRange(SqlParameters);
            SqlDataReader dr = null;
            try
            {
                dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                NSCCommon.CloseSQLConnection(ref conn);
                HandleError(ex.Message, ex.ToString() + cmd.CommandText, "GetDataReader: Error loading from " + TableName, "",  NSCDBAction.Load, ex);
            }
            return dr;
        }
        /// <summary>
        /// <para>Loads the data based on the provided  DataReader. </para>
        /// <para>Make sure ReaderSQL has atleast all the fields involved in a the normal fill based o select * from tablename</para>
        /// </summary>
        /// <returns></returns>
        public bool Fill(SqlDataReader dr)
        {
            bool loaded = false;
            try
            {
                Type type = this.GetType();
                FieldInfo[] mf = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                loadFields(dr, mf);
                loaded = true;
            }
            catch (Exception ex)
            {
                HandleError(ex.Message,ex.ToString(), "CommonLoad12: Error filling from " + TableName, "",  NSCDBAction.Load, ex);
            }
            return loaded;
        }

        /// <summary>
        /// Handle the error as defined by the variable ErrorHandler
        /// </summary>
        /// <param name="orgError"></param>
        /// <param name="fullError"></param>
        /// <param name="title"></param>
        /// <param name="command"></param>
        /// <param name="action"></param>
        /// <param name="exception"></param>
        private void HandleError(string orgError, string fullError, string title, string command, NSCDBAction action, Exception exception)
        {
            HandleError(this.ErrorHandler, this, orgError, fullError, title, command, action,exception);

        }
        /// <summary>
        /// Handle the error as defined by the variable ErrorHandler
        /// </summary>
        /// <param name="orgError"></param>
        /// <param name="fullError"></param>
        /// <param name="title"></param>
        /// <param name="command"></param>
        /// <param name="action"></param>
        /// <param name="exception"></param>
        private static void HandleError(NSCDBErrorHandler ErrorHandler, NSCDBClass2 sender ,string orgError, string fullError, string title, string command, NSCDBAction action, Exception exception)
        {
            if (ErrorHandler == null)
                NSCCommon.ShowError(fullError, title);
            else
                ErrorHandler(sender, action, orgError, fullError, command, title,exception);
        }


        /// &lt;summary&gt;
        //This loads in multiuple events,1 record every event
        //you MUST call LoadNext after last record read to close the connection
        // or program would fail *when ever it hits the limit*
        // and then connection should be able to close
        /// &lt;/summary&gt;
        /// &lt;returns&gt;True if there are more records., false if reached the end&lt;/returns&gt;
        public virtual bool LoadNext()
        {

            MakeEmpty();
            if (conn == null || dr == null)
                return false;
            bool loaded = false;
            Type type = this.GetType();
            FieldInfo[] mf = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

            if ((dr.Read()))
            {
                loadFields(dr, mf);
                loaded = true;
                if (OnLoaded != null)
                    OnLoaded(this, null);
            }
            else
            {
                dr.Close();
                if (Connection == null)
                    NSCCommon.CloseSQLConnection(ref this.conn);
                dr = null;
            }
            return loaded;
        }

        /// <summary>
        /// Loads a text field from the database
        /// </summary>
        /// <param name="fieldName">The name of the field to retreive</param>
        /// <returns></returns>
        public virtual string LoadText(string fieldName)
        {
            string txt = "";
            SqlConnection conn = Connection == null ? NSCCommon.OpenSQLConnection(ConnectionString) : Connection;
            if (conn == null) txt = "";
            SqlCommand cmd = new SqlCommand(
                "select " + ColumnName(fieldName) + " from " + TableName + " where " + idField + " = " + idValue.ToString()
                , conn, Transaction);
            cmd.CommandTimeout = TIMEOUT;
            try
            {
                object o = cmd.ExecuteScalar();
                
                if (o == null || o is DBNull)
                    txt = "";
                else
                   txt = o.ToString();
            }
            catch (Exception ex)
            {
                HandleError(ex.Message, ex.ToString() + cmd.CommandText, "CommonLoad2: Error loading from " + TableName, "", NSCDBAction.Load, ex);
            }
            if (Connection == null)
                NSCCommon.CloseSQLConnection(ref conn);
            return txt;
        }


        /// <summary>
        /// Loads a blob field from the database
        /// </summary>
        /// <param name="fieldName">The name of the field to retreive</param>
        /// <param name="filename">The file name to which to store the blob</param>
        /// <returns>The number of bytes read</returns>
        public virtual int LoadFromBlob(string fieldName, string filename)
        {

            int rv = 0;
            try
            {
                FileStream FS = new FileStream(filename, FileMode.Create, FileAccess.Write);
                rv = LoadFromBlob(fieldName, FS);
                FS.Close();
            }
            catch (Exception ex)
            {
                HandleError(ex.Message, ex.ToString(), "CommonLoad3: Error loading from " + TableName,"",  NSCDBAction.Load, ex);
                rv = 0;
            }
            return rv;
        }


        /// <summary>
        /// Loads a blob field from the database and return the stream to which it wrote the data
        /// </summary>
        /// <param name="fieldName">The name of the field to retreive</param>
        /// <param name="s">The stream into which to load the image. The position var is used to wirted at that position don't forget to set to zero</param>
        /// <returns>The number of bytes read</returns>
        /// <example>
        /// MemoryStream ms = new MemoryStream();
        /// int sz = x.LoadFromBlob("picture", ms);
        /// byte[] tst = ms.GetBuffer();
        /// </example>
        /// <example>
        /// Image img = Image.FromStream(ms);
        /// </example>
        public virtual int LoadFromBlob(string fieldName, Stream s)
        {

            int rv = 0;
            SqlConnection conn = Connection == null ? NSCCommon.OpenSQLConnection(ConnectionString) : Connection;
            if (conn == null) rv = 0;

            SqlCommand cmd = new SqlCommand(
                    "select " + ColumnName(fieldName) + " from " + TableName + " where " + idField + " = " + idValue.ToString()
                    , conn, Transaction);
            cmd.CommandTimeout = TIMEOUT;


            SqlDataReader dr = null;
            try
            {

                dr = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
                if (dr.Read())
                {
                    int bufferSize = 128; // Size of the BLOB buffer.
                    byte[] buffer = new byte[bufferSize]; // The BLOB byte[] buffer to be filled by GetBytes.
                    long bytesRead;      // Reset the starting byte for the new BLOB.
                    long startIndex = 0;

                    BinaryWriter bw = new BinaryWriter(s);
                    startIndex = 0; // Reset the starting byte for the new BLOB.



                    // Read the bytes into outbyte[] and retain the number of bytes returned.
                    bytesRead = dr.GetBytes(0, startIndex, buffer, 0, bufferSize);




                    while (bytesRead == bufferSize)
                    {
                        // Continue reading and writing while there are bytes beyond the size of the buffer.
                        bw.Write(buffer);
                        bw.Flush();

                        // Reposition the start index to the end of the last buffer and fill the buffer.
                        startIndex += bufferSize;
                        rv += bufferSize;
                        bytesRead = dr.GetBytes(0, startIndex, buffer, 0, bufferSize);

                    }
                    rv += (int)bytesRead;
                    // Write the remaining buffer, less the 0x0 byte that SaveToBlob stores after the data.
                    if (bytesRead > 0)
                        bw.Write(buffer, 0, (int)bytesRead - 1);
                    else if (rv > 0)
                        s.SetLength(s.Position - 1);

                    bw.Flush();
                    s.Flush();
                    bw = null;
                }
                dr.Close();
                dr = null;
            }
            catch (Exception ex)
            {
                HandleError(ex.Message, ex.ToString() + cmd.CommandText, "CommonLoad4: Error loading from " + TableName,"",  NSCDBAction.Load, ex);
            }
            if (Connection == null)
                NSCCommon.CloseSQLConnection(ref conn);
            return rv;
        }


        #endregion

        #region Validation

        /// <summary>
        /// This function which validate the user supplied info, (and show error if flag set) is called whenever a save is required.
        /// It is basically called before every Save.
        /// </summary>
        /// <param name="showError"> A flag which indicates whether an error is expected if its not valid</param>
        /// <returns></returns>
        public virtual bool IsValid(bool showError)
        {
            string msg;
            int errorCode;
            return IsValid(out msg, out errorCode, showError);
        }
        /// <summary>
        /// This function which validate the user supplied info, and show error if flag set) is called whenever a save is required.
        /// It is basically called before every Save.
        /// </summary>
        /// <param name="msg"> A flag which indicates whether an error is expected if its not valid</param>
        /// <param name="errorCode"> A custom error code</param>
        /// <param name="showError"> A flag which indicates whether an error is expected if its not valid</param>
        /// <returns></returns>
        public virtual bool IsValid(out string msg, out int errorCode, bool showError)
        {
            msg = "";
            errorCode = 0;
            return true;
        }


        /// <summary>
        /// This function which validate the user supplied info, (and show error if flag set) is called whenever delete is required.
        /// It is basically called before every Save.
        /// </summary>
        /// <param name="showError"> A flag which indicates whether an error is expected if its not valid</param>
        /// <returns></returns>
        public virtual bool IsDeletable(bool showError)
        {
            string msg;
            int errorCode;
            return IsDeletable(out msg, out errorCode, showError);
        }


        /// <summary>
        /// This function which validate the user supplied info, (and show error if flag set) is called whenever delete is required.
        /// It is basically called before every Save.
        /// </summary>
        /// <param name="msg"> A flag which indicates whether an error is expected if its not valid</param>
        /// <param name="errorCode"> A custom error code</param>
        /// <param name="showError"> A flag which indicates whether an error is expected if its not valid</param>
        /// <returns></returns>
        public virtual bool IsDeletable(out string msg, out int errorCode, bool showError)
        {
            msg = "";
            errorCode = 0;
            return true;
        }
        #endregion


        #region Save
        /// <summary>
        /// Insert a new instance to database or update the existing one
        /// </summary>
        /// <returns></returns>
        public virtual bool Save()
        {
            return Save(null, null);
        }
        /// <summary>
        /// Insert a new instance to database or update the existing one. This function is an atomic operation by it self.
        /// </summary>
      
        /// <param name="transaction"> An active transaction object on a connection</param>
        /// <returns></returns>
        public virtual bool Save(SqlConnection conn, SqlTransaction transaction)
        {
            if ( Connection != null)
            {
                conn = Connection;
                transaction = Transaction;
            }

            if (BeforeSave != null)
            {
                NSBeforeModifyEventArgs args = new NSBeforeModifyEventArgs();
                BeforeSave(this, args);
                if (args.Cancel)
                    return false;
            }
            if (!IsValid(false))
            {
                return false;
            }

            bool saved = false;
            Type type = this.GetType();

            bool multi = conn != null;
            if (!multi)
                conn = NSCCommon.OpenSQLConnection(ConnectionString);


            if (conn == null)
                return false;
                       

            bool foundid = false;

            FieldInfo[] mf = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public );

            SqlCommand cmd;
            if (idField != "")
            {
                cmd = new SqlCommand("select "+NonBlobFields+" from " + TableName + " where " + idField + " = " + idValue.ToString(), conn, transaction);
                cmd.CommandTimeout = TIMEOUT;
                SqlDataReader dr2 = null;
                try
                {
                    dr2 = cmd.ExecuteReader(CommandBehavior.SingleRow);

                    if ((dr2.Read()))
                    {
                        foundid = true;
                    }
                    dr2.Close();
                    dr2 = null;
                }
                catch (Exception ex)
                {
                    HandleError(ex.Message, ex.ToString() + "\r\n SQL:" + cmd.CommandText, "CommonSave: Error saving to " + TableName, cmd.CommandText, NSCDBAction.Save, ex);
                }
            }            

            string sql = "";
            int ident = 0;

            cmd = new SqlCommand();
            cmd.CommandTimeout = TIMEOUT;
            cmd.Connection = conn;

            SqlParameterCollection ps = cmd.Parameters;


            if (foundid)
            {
                #region save using update

                string s = "";
                sql = "update " + TableName + " set ";
                for (int i = 0; i <= mf.Length - 1; i++)
                {
                    if (internals[GetType()].dbfields.Contains( mf[i].Name.ToLower()))
                    {
                        if (mf[i].Name.ToLower() == idField.ToLower())
                            ident = (int)mf[i].GetValue(this);

                        if ((int)(internals[GetType()].dbfields[mf[i].Name.ToLower()]) > 0)
                        {
                            if (s != "")
                            {
                                s += ",";
                            }

                            s += mf[i].Name.ToLower() + " = ";
                            s += "@" + mf[i].Name + " ";
                            ps.AddWithValue(mf[i].Name, mf[i].GetValue(this));
                        }
                    }
                }
                if (HasSerializedfields)
                {
                    s += (s.Trim() == "" ? "" : ",") + " serializedprops = @serializedprops  ";
                    ps.AddWithValue("serializedprops", Serialize());
                }
                sql += s + " where " + idField + " = " + ident.ToString();
                cmd.CommandText = sql;
                if (transaction != null)
                    cmd.Transaction = transaction;


                int effected = 0;
                try
                {
                    effected = cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    HandleError(ex.Message, ex.ToString() + "\r\n SQL:" + cmd.CommandText, "CommonSave: Error saving to " + TableName, cmd.CommandText, NSCDBAction.Save, ex);
                }
                if (effected == 0)
                    HandleError("", "Expecting 1 affected rows while reported: " + effected.ToString(), "CommonSave_Update: Error saving to " + TableName, cmd.CommandText, NSCDBAction.Save, null);
                else
                    saved = true;

                if (saved && this.OnEdit != null)
                    OnEdit(ident);            
                
                #endregion
            }
            else
            {
                #region save using new id

                string s = "";
                sql = "INSERT INTO " + TableName + " (";
                for (int i = 0; i <= mf.Length - 1; i++)
                {
                    if (internals[GetType()].dbfields.Contains( mf[i].Name.ToLower()))
                    {
                        if (mf[i].Name.ToLower() == idField.ToLower())
                            ident = (int)mf[i].GetValue(this);

                        if ((int)(internals[GetType()].dbfields[mf[i].Name.ToLower()]) > 0)
                        {
                            if (s != "")
                            {
                                s += ",";
                                sql += ",";
                            }

                            s += "@" + mf[i].Name.ToLower() + " ";
                            sql += mf[i].Name.ToLower();

                            ps.AddWithValue(mf[i].Name, mf[i].GetValue(this));
                        }
                    }
                }
                if (internals[GetType()].blobFields != "")
                {
                    string[] fs = internals[GetType()].blobFields.Split(new string[] { ", " }, StringSplitOptions.None);
                    for (int i = 0; i <= fs.Length - 1; i++)
                    {
                        bool found = false;
                        for (int j = 0; j <= mf.Length - 1; j++)
                        {
                            if (mf[j].Name.ToLower() == fs[i].ToLower())
                                found = true;
                        }

                        if (found)
                        {
                            continue;
                        }

                        if (s != "")
                        {
                            s += ",";
                            sql += ",";
                        }
                        sql += fs[i];
                        if (fs[i].ToLower() == "serializedprops")
                        {
                            s += "@serializedprops ";
                            ps.AddWithValue("serializedprops", Serialize());
                        }
                        else
                            s += "0x0 ";
                    }
                }

                // SCOPE_IDENTITY in the insert's own batch is its id, not one that a trigger made.
                sql += ") VALUES     (" + s + "); SET @ScopeIdentity = SCOPE_IDENTITY()";
                ps.Add("@ScopeIdentity", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.CommandText = sql;
                if (transaction != null)
                    cmd.Transaction = transaction;
                int effected = 0;
                bool exception = false;

                try
                {
                    effected = cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    exception = true;
                    HandleError(ex.Message, ex.ToString() + "\r\n SQL:" + cmd.CommandText, "CommonSave: Error saving to " + TableName, cmd.CommandText, NSCDBAction.Save, ex);
                }
                if (!exception)
                {
                    if (effected == 0)
                        HandleError("", "Expecting 1 affected rows while reported: " + effected.ToString(), "CommonSave_Insert: Error saving to " + TableName, cmd.CommandText, NSCDBAction.Save, null);
                    else
                        saved = true;
                }


                if (saved && idField != "" && internals[GetType()].isIDReadOnly)
                {
                    try
                    {
                        object e = ps["@ScopeIdentity"].Value;
                        ident = int.Parse(e.ToString());
                    }
                    catch (Exception ex)
                    {
                        HandleError(ex.Message, ex.ToString() + "\r\n SQL:" + cmd.CommandText, "CommonSave: Error saving to " + TableName, cmd.CommandText, NSCDBAction.Save, ex);
                    }

                }


                if (saved && this.OnNew != null)
                    OnNew(ident);
                #endregion
            }

            idValue = ident;
            if (!multi)
                NSCCommon.CloseSQLConnection(ref conn);
            if (saved)
                if (OnSaved != null)
                    OnSaved(this, null);
            return saved;
        }


        /// <summary>
        /// Saves a blob field in the database
        /// </summary>
        /// <param name="fieldName">The name of the field to retreive</param>
        /// <param name="filename">The file name from which to load the blob</param>
        /// <returns>The number of bytes saved</returns>
        public virtual int SaveToBlob(string fieldName, string filename)
        {
            int rv = 0;
            try
            {
                FileStream FS = new FileStream(filename, FileMode.Open, FileAccess.Read);
                rv = SaveToBlob(fieldName, FS);
                FS.Close();
            }
            catch (Exception ex)
            {
                rv = 0;
                NSCCommon.ShowError(ex.ToString(), "SaveToBlob: Error saving to " + TableName);
                HandleError(ex.Message, ex.ToString(), "SaveToBlob: Error saving to " + TableName,"",  NSCDBAction.Save, ex);
            }
            return rv;
        }

        /// <summary>
        /// Saves a blob field in the database
        /// </summary>
        /// <param name="s">The stream into which to load the image. The position var is used to wirted at that position don't forget to set to zero</param>
        /// <param name="fieldName">The name of the field to retreive</param>
        /// <returns>The number of bytes saved</returns>
        /// <example>
        /// MemoryStream ms = new MemoryStream();
        /// int sz = x.LoadFromBlob("picture", ms);
        /// byte[] tst = ms.GetBuffer();
        /// </example>
        /// <example>
        /// Image img = Image.FromStream(ms);
        /// </example>
        public virtual int SaveToBlob(string fieldName, Stream s)
        {
            int rv = 0;
            SqlConnection conn = Connection == null ? NSCCommon.OpenSQLConnection(ConnectionString) : Connection;
            if (conn == null) rv = 0;

            SqlCommand cmd = new SqlCommand(
            "update " + TableName + " set " + ColumnName(fieldName) + " = 0x0 where " + idField + " = " + idValue.ToString()
                  , conn, Transaction);
            cmd.CommandTimeout = TIMEOUT;


            SqlCommand GetPointer = new SqlCommand("SELECT @Pointer = TEXTPTR(" + ColumnName(fieldName) + ") FROM " + TableName + " where " + idField + " = " + idValue.ToString()
                                    , conn, Transaction);
            GetPointer.CommandTimeout = TIMEOUT;
            SqlParameter parmPointer = GetPointer.Parameters.Add("@Pointer", SqlDbType.Binary, 16);
            parmPointer.Direction = ParameterDirection.Output;



            try
            {

                // set the field to empty first
                cmd.ExecuteNonQuery();
                //And Init the pointer to it.
                GetPointer.ExecuteNonQuery();

                int bufferSize = 128;
                SqlCommand UpdateBlob = new SqlCommand("UPDATETEXT " + TableName.Trim() + "." + ColumnName(fieldName) + " @Pointer @Offset 0 @Bytes", conn, Transaction);
                UpdateBlob.CommandTimeout = TIMEOUT;
                SqlParameter parmPointer2 = UpdateBlob.Parameters.Add("@Pointer", SqlDbType.Binary, 16);

                parmPointer2.Value = (byte[])parmPointer.Value;
                SqlParameter parmBytes = UpdateBlob.Parameters.Add("@Bytes", SqlDbType.Binary, bufferSize);
                SqlParameter parmOffset = UpdateBlob.Parameters.Add("@Offset", SqlDbType.Int);

                parmOffset.Value = 0;
                s.Position = 0;

                BinaryReader br = new BinaryReader(s);
                byte[] buffer = br.ReadBytes(bufferSize);
                int offset = 0;


                while (buffer.Length != 0)
                {
                    parmBytes.Value = buffer;
                    UpdateBlob.ExecuteNonQuery();
                    offset += bufferSize;
                    rv += buffer.Length;
                    parmOffset.Value = offset;
                    buffer = br.ReadBytes(bufferSize);
                }
                br.Close();
                if (Connection == null)
                    conn.Close();
            }
            catch (Exception ex)
            {
                rv = 0;
                HandleError(ex.Message, ex.ToString() + "\r\n SQL:" + GetPointer.CommandText, "SaveToBlob: Error saving to " + TableName, GetPointer.CommandText, NSCDBAction.Save, ex);
            }
            if (Connection == null)
                NSCCommon.CloseSQLConnection(ref conn);
            return rv;
        }


        /// <summary>
        /// Save empty blob field in the database
        /// </summary>
        /// <param name="fieldName">The name of the field to empty</param>
        /// <returns>True if the field was emptied</returns>

        public virtual bool EmptyBlob(string fieldName)
        {
            bool rv = true;
            SqlConnection conn = Connection == null ? NSCCommon.OpenSQLConnection(ConnectionString) : Connection;
            if (conn == null) rv = false;

            SqlCommand cmd = new SqlCommand(
           "update " + TableName + " set " + ColumnName(fieldName) + " = 0x0 where " + idField + " = " + idValue.ToString()
                 , conn, Transaction);
            cmd.CommandTimeout = TIMEOUT;


            try
            {
                // set the field to empty first
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                rv = false;
                HandleError(ex.Message, ex.ToString() + "\r\n SQL:" + cmd.CommandText, "EmptyBlob: Error saving to " + TableName, cmd.CommandText, NSCDBAction.Save, ex);
            }
            if (Connection == null)
                NSCCommon.CloseSQLConnection(ref conn);
            return rv;
        }



        #endregion

        #region Sql Stuff

        
        /// <summary>
        /// Delete the object having the id specified
        /// </summary>
        /// <param name="id">The id of the object to be deleted</param>
        /// <param name="type">The type of the object to be deleted</param>
        /// <returns></returns>
        public static bool Delete(int id, Type type)
        {
            bool rv = Delete(" where " + internals[type].tableName + "." + internals[type]._idField + " = " + id.ToString(), type);
            if (rv)
            {
                foreach (var onDelete in internals[type].OnDelete)
                    onDelete(id);
            }
            return rv;
        }

        /// <summary>
        /// Delete this instance from  the database. Make sure the idfield is populated correctly before call this function
        /// </summary>
        /// <returns></returns>
        public virtual bool Delete()
        {
            return Delete((SqlConnection)null, (SqlTransaction)null);
        }
        /// <summary>
        /// Delete this instance from  the database. Make sure the idfield is populated correctly before call this function
        /// This method is an atomic operation by it self.
        /// </summary>
        /// <param name="transaction">An active transaction object on a connection</param>
        /// <returns></returns>
        public virtual bool Delete(SqlConnection conn, SqlTransaction transaction)
        {
            if (Connection != null)
            {
                conn = Connection;
                transaction = Transaction;
            }


            if (BeforeDelete != null)
            {
                NSBeforeModifyEventArgs args = new NSBeforeModifyEventArgs();
                BeforeDelete(this, args);
                if (args.Cancel)
                    return false;
            }

            if (!IsDeletable(false))
            {
                return false;
            }

            bool rv = Delete(" where " + TableName + "." + internals[GetType()]._idField + " = " + idValue.ToString(), this.GetType(), conn, transaction, this.ErrorHandler, this, TableName);
            if (rv)
            {
                int id = idValue;
                MakeEmpty();
                if (OnDelete != null)
                    OnDelete(id);
            }
            if (rv)
                if (OnDeleted != null)
                    OnDeleted(this, null);
            return rv;
        }


        /// <summary>
        /// Execute Delete statement. The contents are built using the string parameter. This function generates a syntactically correct 
        /// delete statematement, and execute it
        /// </summary>
        /// <param name="SqlCondition"></param>
        /// <returns></returns>
        public static bool Delete(string SqlCondition, Type type, SqlConnection conn, SqlTransaction transaction)
        {
            return Delete(SqlCondition, type, conn, transaction,null,null);
        }

        /// <summary>
        /// Execute Delete statement. The contents are built using the string parameter. This function generates a syntactically correct 
        /// delete statematement, and execute it
        /// </summary>
        /// <param name="SqlCondition"></param>
        /// <returns></returns>
        public static bool Delete(string SqlCondition,Type type, SqlConnection conn, SqlTransaction transaction, NSCDBErrorHandler errorHandler,NSCDBClass2 sender)
        {
            return Delete(SqlCondition, type, conn, transaction, errorHandler, sender, null);
        }

        /// <summary>
        /// Execute Delete statement. The contents are built using the string parameter. This function generates a syntactically correct 
        /// delete statematement, and execute it
        /// </summary>
        /// <param name="SqlCondition"></param>


        /// <returns></returns>
        private static bool Delete(string SqlCondition, Type type, SqlConnection conn, SqlTransaction transaction,NSCDBErrorHandler errorHandler, NSCDBClass2 sender, string tablename)
        {
            bool rv = false;

            bool multi = conn != null;
            if (conn == null)
            {
                conn = NSCCommon.OpenSQLConnection(internals[type].connectionString);
            }
            if (conn == null)
                rv = false;

            SqlCommand cmd = new SqlCommand("delete from " + (string.IsNullOrEmpty(tablename) ? internals[type].tableName : tablename) + " " + SqlCondition, conn);
            cmd.CommandTimeout = TIMEOUT;
            if (transaction != null)
                cmd.Transaction = transaction;

            try
            {
                int effected = cmd.ExecuteNonQuery();

                if (effected <= 0)
                    rv = false;
                else
                    rv = true;
            }
            catch (Exception ex)
            {
                HandleError(errorHandler, sender, ex.Message, ex.ToString() + "\r\n SQL:" + cmd.CommandText, "CommonDelete: Error deleting from " + internals[type].tableName, cmd.CommandText, NSCDBAction.Delete, ex);
            }
            if (!multi)
                NSCCommon.CloseSQLConnection(ref conn);
            return rv;
        }

        /// <summary>
        /// Execute Delete statement. The contents are built using the string parameter. This function generates a syntactically correct 
        /// delete statement, and execute it
        /// </summary>
        /// <param name="SqlCondition"></param>
        /// <returns></returns>

        public static bool Delete(string SqlCondition,Type type)
        {
            return Delete(SqlCondition, type, null, null);
        }
        #endregion

        public event EventHandler BeforeSave;
        public event EventHandler BeforeLoad;
        public event EventHandler BeforeDelete;
        public event EventHandler OnSaved;
        public event EventHandler OnLoaded;
        public event EventHandler OnDeleted;

        private bool HasSerializedfields
        {
            get
            {
                return (GetType().GetCustomAttributes(typeof(NSSerializedField), true).Length > 0);
            }
        }
        public string Serialize()
        {
            Dictionary<string, object> h = new Dictionary<string, object>();
            foreach (var f in GetType().GetFields())
                if (f.GetCustomAttributes(typeof(NSSerializedField), true).Length > 0)
                    h.Add(f.Name, f.GetValue(this));
            foreach (var p in GetType().GetProperties())
                if (p.GetCustomAttributes(typeof(NSSerializedField), true).Length > 0)
                    h.Add(p.Name, p.GetValue(this, null));
            if (h.Count == 0)
                return "";
            else
            {
                JavaScriptSerializer s = new JavaScriptSerializer();
                return s.Serialize(h);
            }

        }

        public void Deserialize(string s)
        {
            if (s == "")
                return;
            Dictionary<string, object> h;
            JavaScriptSerializer js = new JavaScriptSerializer();
            try
            {
                h = js.Deserialize<Dictionary<string, object>>(s); 

            }
            catch (Exception)
            {
                return;
            }
            foreach (var f in GetType().GetFields())
                if (f.GetCustomAttributes(typeof(NSSerializedField), true).Length > 0)
                    if (h.ContainsKey(f.Name))
                        f.SetValue(this, f.FieldType == typeof(decimal) ? decimal.Parse( h[f.Name].ToString()) : h[f.Name]);
            foreach (var p in GetType().GetProperties())
                if (p.GetCustomAttributes(typeof(NSSerializedField), true).Length > 0)
                    if (h.ContainsKey(p.Name))
                        p.SetValue(this, p.PropertyType == typeof(decimal) ? decimal.Parse( h[p.Name].ToString()): h[p.Name],null);
        }

    }
    #endregion

}
