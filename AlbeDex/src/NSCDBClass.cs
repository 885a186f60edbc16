/*
 * Maps rows of one SQL Server table onto the instance fields of a subclass, which supplies the
 * connection string, table name and id field name. The constructor reads the table's column schema
 * once with "select top 0 *" and records each column's position, read-only flag and whether it is
 * a blob. Loading selects only non-blob columns and copies each value into the instance field of
 * the same lower-cased name by reflection. Saving checks whether a row with the current id exists,
 * issues an UPDATE or INSERT, then reloads that row. Multi-row reads share the conn and dr
 * members: CommonLoad with multi set, then CommonLoadNext until it returns false, or EndMultiLoad.
 * Blob columns are written and read separately in 128-byte chunks.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace AlbeDex
{
	public abstract class NSCDBClass
	{
		/// <summary>
		/// When true, load and save report every instance field that has no matching column.
		/// </summary>
		protected abstract bool debugCommonLoadSave{get;}
		/// <summary>
		/// Names both the instance field and the column that identify a row; an empty value makes
		/// CommonSave always insert and skip the reload.
		/// </summary>
		protected abstract string idField{get;}
		public abstract string ConnectionString{get;}
		public abstract string TableName{get;}


		Hashtable dbfields=null; //column name -> signed 1-based column index, negative when the column is read only.
		Hashtable dbnonblobfields=null; //same as dbfields, but only for non blob columns, indexed among them.
		
		/// <summary>
		/// nonBlobFields holds table-qualified names and blobFields bare names, both joined by ",
		/// "; orgTableName is the TableName seen when the schema was read.
		/// </summary>
		string allFields="", nonBlobFields="", blobFields="",orgTableName="";

		/// <summary>
		/// Taken from the schema's IsReadOnly flag for the id column; when true, CommonSave reads
		/// the new id back from SCOPE_IDENTITY after an insert.
		/// </summary>
		bool isIDReadOnly=false;
		/// <summary>
		/// Kept open between a multi-row CommonLoad and the following CommonLoadNext calls.
		/// </summary>
		SqlConnection conn=null;
		SqlDataReader dr=null;
		/// <summary>
		/// getFields calls the abstract ConnectionString and TableName from here, so their
		/// overrides run before the subclass constructor body and must not depend on state set
		/// there.
		/// </summary>
		public NSCDBClass() {
			getFields();
		}

		/// <summary>
		/// Column names were qualified with the table name at schema time; if TableName now returns
		/// something else, the prefix is swapped by text replacement, e.g. "Person.name" becomes
		/// "Person2.name" when TableName is "Person2".
		/// </summary>
		string NonBlobFields {
			get {
				if (TableName==orgTableName) return nonBlobFields;
				else return  nonBlobFields.Replace(orgTableName,TableName);
			}
		}

		protected virtual bool CommonLoad(string SqlCondition) {
			return CommonLoad(SqlCondition, false);
		}
		/// <summary>
		/// Builds a condition such as " where Person.id = 7" and loads a single row.
		/// </summary>
		protected virtual bool CommonLoad(int id) {
			return CommonLoad(" where " + TableName + "." + idField + " = " + id.ToString(), false);
		}


		protected virtual bool CommonDelete(int id) {
			return CommonDelete(" where " + TableName + "." + idField + " = " + id.ToString() );
		}

		/// <summary>
		/// Advances the reader left open by a multi-row CommonLoad; when rows run out it closes the
		/// reader and connection and clears dr, so later calls return false at once.
		/// </summary>
		protected virtual bool CommonLoadNext() {
			if (conn==null || dr==null) return false;

			bool ret=false;

			Type t=this.GetType();
			// Private fields declared in base classes, this class's own bookkeeping included, are
			// not returned for the subclass type, so they are never matched against columns.
			FieldInfo[] m=t.GetFields(BindingFlags.Instance   | BindingFlags.NonPublic | BindingFlags.Public);
	
			if (dr.Read()) { 

				loadFields(dr, m);

				ret=true;
			} else {
				dr.Close();
				NSCCommon.CloseSQLConnection(ref conn);
				dr=null;
			}

			return ret;
		}

		/// <summary>
		/// way to end loading in multi mode connection and close everything. Not necessary, but a good measure.
		/// </summary>
		public void EndMultiLoad() {
			NSCCommon.CloseSQLConnection(ref conn);
			// dr may already be null here, so the close is guarded.
			try {	dr.Close();	} catch (Exception) {		}
			dr=null;
		}

		protected virtual bool CommonLoad(string SqlCondition, bool multi) {
			return CommonLoad(SqlCondition, multi, false);
		}

		protected virtual bool CommonLoad(string SqlCondition, bool multi, bool distinct) {
			
			return CommonLoad(SqlCondition, multi, distinct, false);
		}
		/// <summary>
		/// multi keeps the reader open after the first row for CommonLoadNext; leaveConnectionOpen
		/// reuses and keeps the existing connection instead of closing it.
		/// </summary>
		protected virtual bool CommonLoad(string SqlCondition, bool multi, bool distinct,bool leaveConnectionOpen) {
			bool ret=false;

			Type t=this.GetType();


			// A reader left over from an earlier multi-row load is closed first; the connection is
			// closed too unless it is to be reused.
			if (conn!=null) {
				if (!leaveConnectionOpen) NSCCommon.CloseSQLConnection(ref conn);
				try {
					dr.Close();
				} catch (Exception) {
				}
				dr=null;
			}
			if (conn==null) conn = NSCCommon.OpenSQLConnection(ConnectionString);
    
			if (conn==null) ret=false; 
    
			string sqlString;

			// Example: distinct set and nonBlobFields " Person.id, Person.name " give "select
			// distinct Person.id, Person.name  from Person where ...". Blob columns are never
			// selected, which is why loadFields indexes through dbnonblobfields.
			sqlString = "select " +(distinct? " distinct" : "")  +NonBlobFields + " from " + TableName + " " + SqlCondition;

			SqlCommand myCommand = new SqlCommand(sqlString, conn); 
			dr=null;
			try {
				CommandBehavior cm;
				if (multi)	cm=CommandBehavior.Default;
				else cm=CommandBehavior.SingleRow;
				dr = myCommand.ExecuteReader(cm);		
				FieldInfo[] m=t.GetFields(BindingFlags.Instance   | BindingFlags.NonPublic | BindingFlags.Public);
	
				if (dr.Read()) { 

					loadFields(dr, m);

					ret=true;
				}

				// The reader stays open only for a multi-row load that found a row; otherwise
				// there is nothing for CommonLoadNext to continue.
				if ((!multi) || (!ret)){
					dr.Close();
					dr=null;
				}

			} catch (Exception e) {
				NSCCommon.ShowError(e.ToString(), "CommonLoad: Error loading from " + TableName);
			}
			if ((!multi || !ret) && (!leaveConnectionOpen)) NSCCommon.CloseSQLConnection(ref conn);

			return ret;
		}

		/// <summary>
		/// Looks the field up by the exact, case-sensitive idField name; a missing field shows an
		/// error and yields 0, and a field that is not an int makes the cast throw.
		/// </summary>
		int idValue { //this returns the value of the field id for the current object.

			get {
				Type t = this.GetType();
				FieldInfo f=t.GetField(idField,BindingFlags.Instance   | BindingFlags.NonPublic | BindingFlags.Public);
				if (f==null) { 
					NSCCommon.ShowError("Cannot get the id field","NSCDBClass.idValue");
					return 0;
				}
				return (int) f.GetValue(this);
			}
		}

		/// <summary>
		/// Uses its own local connection, which hides the conn member, so an open multi-row load is
		/// not disturbed until the final reload.
		/// </summary>
		protected virtual bool CommonSave() {
			bool ret=false;

			Type t=this.GetType();

			SqlConnection conn=NSCCommon.OpenSQLConnection(ConnectionString); 

  
			if (conn==null) ret=false; 
		
			bool bUpdate=false;	

			FieldInfo[] m=t.GetFields(BindingFlags.Instance   | BindingFlags.NonPublic | BindingFlags.Public);
	
			if (idField!="") {
				// Only decides between UPDATE and INSERT: any row with the current id means
				// update.
				SqlCommand myCommand = new SqlCommand("select "+NonBlobFields+" from " + TableName+ " where " + idField+ " = " + idValue.ToString()	,conn);
				SqlDataReader myReader=null;
				try {
					myReader = myCommand.ExecuteReader(CommandBehavior.SingleRow);		
					if (myReader.Read()) { 
						bUpdate=true;
					}

					myReader.Close();
					myReader=null;
				} catch (Exception e) {
					NSCCommon.ShowError(e.ToString()+"\r\n SQL:"+myCommand.CommandText, "CommonSave: Error saving to " + TableName);
				}
			}

			string sqlString="";
			int id=0;
			
			if (bUpdate) {
				string sqlB = "";

				sqlString = "update " + TableName + " set ";
				// Only writable columns (positive dbfields entries) go into SET; read-only ones
				// such as an identity id are skipped, but the id value is still captured for the
				// WHERE clause. Example: id 7 read-only and name "O'Neil" give "update Person set
				// name = N'O''Neil'where id = 7".
				for (int i=0; i<m.Length; i++) {
					if (dbfields.Contains(m[i].Name.ToLower())) {
						if (m[i].Name.ToLower() == idField.ToLower()) id = (int) m[i].GetValue(this);
						if ((int)dbfields[m[i].Name.ToLower()] >0) {
							if (sqlB != "") {
								sqlB = sqlB + ",";
							}

							sqlB = sqlB + m[i].Name.ToLower() + " = " ;
							sqlB +=DBValue(m[i].GetValue(this));
						}
					} else {
						if (debugCommonLoadSave)
							NSCCommon.ShowError("Field " + m[i].Name + " not found in Table.", "CommonSave: Warning saving to " + TableName);
					}

				}

				sqlString += sqlB + "where " + idField + " = " + id.ToString();

				SqlCommand myCommand = new SqlCommand(sqlString, conn); 

				int nRowsAffected=0;
				try {
					nRowsAffected = myCommand.ExecuteNonQuery();
				} catch (Exception e) {
					NSCCommon.ShowError(e.ToString()+"\r\n SQL:"+myCommand.CommandText, "CommonSave: Error saving to " + TableName);
				}

				// The save counts as successful only when exactly one row changed.
				if (nRowsAffected != 1)
					NSCCommon.ShowError("Expecting 1 affected rows while reported: " + nRowsAffected.ToString(), "CommonSave_Update: Error saving to " + TableName);
				else
					ret=true;
			} else {
				string sqlB="";

				// Builds the column list and the values list in step, adding a comma to both
				// before every entry but the first.
				sqlString = "INSERT INTO " + TableName + " (";
				for (int i=0; i<m.Length; i++) {
					if (dbfields.Contains(m[i].Name.ToLower())) {
						if (m[i].Name.ToLower() == idField.ToLower()) id = (int) m[i].GetValue(this);
						if ((int)dbfields[m[i].Name.ToLower()] >0) {
							if (sqlB != "") {
								sqlB = sqlB + ",";
								sqlString =sqlString + ",";
							}

							sqlB = sqlB + DBValue(m[i].GetValue(this));
							sqlString =sqlString + m[i].Name.ToLower();
						}
					} else {
						if (debugCommonLoadSave)
							NSCCommon.ShowError("Field " + m[i].Name + " not found in Table.", "CommonSave: Warning saving to " + TableName);
					}
				}




				// Blob columns with no instance field of that name are inserted as the single byte
				// 0x0; e.g. blobFields "photo, notes" splits into "photo" and "notes".
				if (blobFields!="") {
					string[] sp=blobFields.Split(new string[]{", "}, StringSplitOptions.None);
					for (int i=0;i<sp.Length;i++) {
						bool fnd=false;
						for (int j=0;j<m.Length;j++) if (m[j].Name.ToLower()==sp[i].ToLower()) fnd=true;

						if (!fnd) {
							if (sqlB != "") {
								sqlB = sqlB + ",";
								sqlString =sqlString + ",";
							}
							sqlString =sqlString + sp[i];
							sqlB = sqlB + "0x0 " ;
						}
					}
				}



				// SCOPE_IDENTITY in the insert's own batch is its id, not one that a trigger made.
				sqlString = sqlString + ") VALUES     (" + sqlB + "); SET @ScopeIdentity = SCOPE_IDENTITY()";

				SqlCommand myCommand = new SqlCommand(sqlString, conn); 
				myCommand.Parameters.Add("@ScopeIdentity", SqlDbType.Int).Direction = ParameterDirection.Output;

				int nRowsAffected=0;
				try {
					nRowsAffected = myCommand.ExecuteNonQuery();
				} catch (Exception e) {
					NSCCommon.ShowError(e.ToString()+"\r\n SQL:"+myCommand.CommandText, "CommonSave: Error saving to " + TableName);
				}

				if (nRowsAffected != 1)
					NSCCommon.ShowError("Expecting 1 affected rows while reported: " + nRowsAffected.ToString(), "CommonSave_Insert: Error saving to " + TableName);
				else
					ret=true;

				// For an identity id the value comes from the output parameter; otherwise id keeps
				// the value the field held before the insert.
				if (idField!="" && isIDReadOnly) {
					try {
						object r=myCommand.Parameters["@ScopeIdentity"].Value;
						id= int.Parse(r.ToString());
					} catch (Exception e) {
						NSCCommon.ShowError(e.ToString()+"\r\n SQL:"+myCommand.CommandText, "CommonSave: Error saving to " + TableName);
					}
				}

			}

			// Reloading by id copies back whatever the database set, such as a new identity or
			// column defaults.
			if (idField!="") CommonLoad(id);
			NSCCommon.CloseSQLConnection(ref conn);

			return ret;
		}

		/// <summary>
		/// Formats a value as a SQL literal: null gives '', true gives '1', an enum its number, a
		/// DateTime month/day/year with 24-hour time, a string N'...' with quotes doubled (a'b
		/// gives N'a''b'), and anything else its invariant-culture text, e.g. 2.5 gives '2.5'.
		/// </summary>
		string DBValue(object o) {
			if (o==null) return "''";
			if (o is bool) return (bool)o ? "'1'" : "'0'";
			if (o is Enum) return "'"+((int)o).ToString()+"'";
			if (o is DateTime) return "'"+((DateTime)o).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)+"'";
			string s=Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture);
			s=s.Replace("'","''");
			if (o is string) return "N'"+s+"'";
			return "'"+s+"'";
		}

		/// <summary>
		/// Reader ordinal is the stored signed index made positive minus one, e.g. -2 gives ordinal
		/// 1. A DBNull becomes "" for strings, the default (0, false) for value types and null
		/// otherwise.
		/// </summary>
		void loadFields(SqlDataReader dr, FieldInfo[] mf) {
			for (int i=0; i<mf.Length; i++) {
				if (dbnonblobfields.Contains(mf[i].Name.ToLower())) {
					int index=Math.Abs((int)dbnonblobfields[mf[i].Name.ToLower()])-1;
					object o=dr.GetValue(index);
					if (o==DBNull.Value) {
						if ((mf[i].FieldType.Name == "String")) o= "" ;
						else o = mf[i].FieldType.IsValueType ? Activator.CreateInstance(mf[i].FieldType) : null;
					}
        
					mf[i].SetValue(this, o);

				} else {
					if (debugCommonLoadSave)
						NSCCommon.ShowError("Field " + mf[i].Name + " not found in Table.", "CommonLoad: Warning loading from " + TableName);
				}
			}

		}

		/// <summary>
		/// Runs its query once per instance; the top 0 select returns no rows but still exposes the
		/// column schema.
		/// </summary>
		void  getFields() {
		
			if (dbfields!=null) return;

			SqlConnection conn =null;
			
			SqlCommand cmd=null;
			
			SqlDataReader dr=null;

			try {
				conn = NSCCommon.OpenSQLConnection(ConnectionString);
				cmd = new SqlCommand( "select top 0 * from " + TableName, conn);
				dr=cmd.ExecuteReader(CommandBehavior.SingleRow);
				getFields(dr);
			} catch (Exception) {
				NSCCommon.ShowError("عدم دسترسی به دسترسی به ستون های جدول " + TableName,  "خطا در برقراری بانک های اطلاعاتی");
			}finally {
				NSCCommon.CloseSQLConnection(ref conn);
				try {
					dr.Close();
			
				} catch (Exception) {				}
			}
		}

		void getFields(SqlDataReader dr) {
			if (dbfields!=null) return;

			orgTableName=TableName;
			
			Hashtable h=new Hashtable();
			Hashtable h2=new Hashtable();
			allFields="";
			nonBlobFields="";
			blobFields="";
			DataTable t=dr.GetSchemaTable();

			int k=0;
			for (int i=0;i<dr.FieldCount;i++) {
				
				
				// Example: columns id (identity), name and photo (image) give id -> -1, name -> 2,
				// photo -> 3 in dbfields.
				h.Add(dr.GetName(i).ToLower(),((bool)t.Rows[i]["IsReadOnly"]?-1:1)*(i+1));
			
				// Compared case-insensitively, unlike the lookup in idValue.
				if (dr.GetName(i).ToLower()==idField.ToLower()) isIDReadOnly=(bool) t.Rows[i]["IsReadOnly"];
				if (allFields!="") allFields+=", ";
				allFields+=dr.GetName(i);


				// IsLong columns are kept out of nonBlobFields and h2, so k counts only non-blob
				// columns; in the example above h2 holds id -> -1 and name -> 2, matching their
				// positions in the load select.
				if (!((bool) t.Rows[i]["IsLong"])) {
					if (nonBlobFields!="") nonBlobFields+=", ";
					nonBlobFields+=TableName+ "." +dr.GetName(i);
					h2.Add(dr.GetName(i).ToLower(),((bool)t.Rows[i]["IsReadOnly"]?-1:1)*(k+1));
					k++;
				} else {
					if (blobFields!="") blobFields+=", ";
					blobFields+=dr.GetName(i);
				}
			}

			// The padding supplies the spaces around the list when it is concatenated between
			// "select" and "from".
			allFields=" "+allFields+" ";
			nonBlobFields=" "+nonBlobFields+" ";

			dbfields=h;
			dbnonblobfields=h2;
			
		}

		/// <summary>
		/// Returns true only when at least one row was deleted; the condition text is used as
		/// given.
		/// </summary>
		protected virtual bool CommonDelete(string SqlCondition) {
			bool ret=false;

			SqlConnection conn=NSCCommon.OpenSQLConnection(ConnectionString);
    
			if (conn==null) ret=false; 
    
			string sqlString;

			sqlString = "delete from " + TableName + " " + SqlCondition;

			SqlCommand myCommand = new SqlCommand(sqlString, conn);
			try {
				int nRowsAffected = myCommand.ExecuteNonQuery();
				if (nRowsAffected<=0) ret= false; else ret= true;
			} catch (Exception e) {
				NSCCommon.ShowError(e.ToString(), "CommonLoad: Error loading from " + TableName);
			}

			NSCCommon.CloseSQLConnection(ref conn);

			return ret;
		}

		/// <summary>
		/// Builds a table from every instance field returned by reflection: e.g. int id and string
		/// name give "[id] [int] IDENTITY , [name] [nvarchar] (100)". Any char type gets length
		/// 100, the field named exactly idField gets IDENTITY, and the statement text is returned
		/// whether or not it ran.
		/// </summary>
		protected virtual string CreateTable() {
			SqlConnection conn=null;
			
			SqlCommand cmd=null;
			

			string s=" Create Table " + TableName + " ( ";
			Type t=this.GetType();
			FieldInfo[]  f=t.GetFields(BindingFlags.Instance   | BindingFlags.NonPublic | BindingFlags.Public);
			string d="";
			for (int i=0;i<f.Length;i++) {
				if (i>0) s+=", ";
				d=sqlType(f[i].FieldType.Name);
				s+="["+f[i].Name+"] " + "["+ d +"]"  ; 
				if (d.ToLower().IndexOf("char")!=-1) s+=" (100) " ;
				if (f[i].Name==idField) s+=" IDENTITY ";
			}

			s+=") on [primary]";

			try {
				conn = NSCCommon.OpenSQLConnection(ConnectionString);
				cmd = new SqlCommand( s, conn);

				if (cmd.ExecuteNonQuery()==0) 
					NSCCommon.ShowError(
						"Expecting atleast 1 affected rows while reported: 0", 
						"CreateTable: Error creating table " + TableName
						);
					else
					NSCCommon.ShowError(
						"A simple table named " + TableName + " created successfully!\r\n Modify this table for exact needs!",
						"CreateTable"
						);
			} catch (Exception) {
				NSCCommon.ShowError("عدم دسترسی به دسترسی به ستون های جدول " + TableName,  "خطا در برقراری بانک های اطلاعاتی");
			} finally {
				NSCCommon.CloseSQLConnection(ref conn);
			}

			return s;
		}

		/// <summary>
		/// Matches the lower-cased CLR type name, e.g. "Int32" gives int and "Double" gives
		/// numeric; an unmatched name shows a warning and falls back to int.
		/// </summary>
		string sqlType(string typeName) {
			string[,] m=new string[,] {
				{"int", "int" },
				{"int32", "int" },
				{"int64", "BigInt" },
				{"char", "char" },
				{"datetime","datetime" },
				{"decimal", "decimal" },
				{"float", "float" },
				{"string", "nvarchar" } ,
				{"double", "numeric"},
				{"bool", "bit"},
				{"boolean", "bit"}
			} ;

			string s=typeName.ToLower();
			for (int i=0;i<=m.GetUpperBound(0);i++) if (s==m[i,0]) return m[i,1] ;
			NSCCommon.ShowError("Unknown corresponding data type for type '"+typeName+"'. Assuming 'int'" ,"NSCDBClass.sqlType");
			return "int";
		}

		/// <summary>
		/// FileMode.Create replaces any existing file; on error the size is reported as 0.
		/// </summary>
		public virtual int LoadFromBlob(string fieldName, string filename) {
			int size=0;
			try {
				FileStream s=new FileStream(filename, FileMode.Create,FileAccess.Write);
				size= LoadFromBlob(fieldName, s);
				s.Close();
			} catch (Exception e) {
				NSCCommon.ShowError(e.ToString(), "CommonLoad: Error loading from " + TableName);
				size=0;
			}
			return size;
		}


		/// <summary>
		/// Returns the column's text for the row with the current id, or "" when no row matches.
		/// </summary>
		public virtual string LoadText(string fieldName) {
			string s="";
			SqlConnection conn = NSCCommon.OpenSQLConnection(ConnectionString);  
			if (conn==null) s="";

			SqlCommand myCommand = new SqlCommand("select " + fieldName  + " from " + TableName + " where " + idField + " = " + idValue.ToString() , conn );	
			SqlDataReader dr=null;
			try {
				CommandBehavior cm;
				cm=CommandBehavior.SequentialAccess;
				dr = myCommand.ExecuteReader( cm );		


				if (dr.Read()) { 
					s= dr[0].ToString();
				}
				dr.Close();
				dr=null;
			} catch (Exception e) {
				NSCCommon.ShowError(e.ToString(), "CommonLoad: Error loading from " + TableName);
			}
			NSCCommon.CloseSQLConnection(ref conn);

			return s ;
		}


		/// <summary>
		/// Reads the column in 128-byte chunks from the row with the current id. The returned size
		/// counts every byte read, the trailing byte included.
		/// </summary>
		public virtual int LoadFromBlob(string fieldName, Stream s ) {
			
			

			int size=0;
			SqlConnection conn = NSCCommon.OpenSQLConnection(ConnectionString);  
			if (conn==null) size= 0;

			SqlCommand myCommand = new SqlCommand("select " + fieldName  + " from " + TableName + " where " + idField + " = " + idValue.ToString() , conn );	
			SqlDataReader dr=null;
			try {
				CommandBehavior cm;
				cm=CommandBehavior.SequentialAccess;
				dr = myCommand.ExecuteReader( cm );		


				if (dr.Read()) { 
					Int32 bufferSize=128;			// Size of the BLOB buffer.
					byte[] outByte = new byte[bufferSize];		// ByteArray that will be cast into the returned object.
					long retval;					// bytes returned from GetBytes.
					long startIndex = 0;			// bytes index.
					BinaryWriter oWriter = new BinaryWriter(s);		// prepare BinaryWriter to write the received data into Memory


					// Example: 300 stored bytes read as 128, 128 and 44, and only 43 of the last
					// 44 are written. With exactly 256 bytes the last read returns 0, so the byte
					// already written is cut off with SetLength, which needs a seekable stream.
					startIndex = 0;
					// Read the bytes into outbyte[] and retain the number of bytes returned.
					retval = dr.GetBytes(0, startIndex, outByte, 0, bufferSize);   
					

					// Continue reading and writing while there are bytes beyond the size of the buffer.
					while (retval == bufferSize) {
						oWriter.Write(outByte);
						oWriter.Flush();
						startIndex += bufferSize;
						size+=bufferSize;



						retval = dr.GetBytes(0, startIndex, outByte, 0, bufferSize);
					}
		
			
					// Write the remaining buffer.
					size+=(int)retval;
					// -1 leaves out the 0x0 byte that SaveToBlob stores after the data, the last one read.
					if (retval > 0)
						oWriter.Write(outByte, 0, (int)retval - 1 );
					else if (size > 0)
						s.SetLength(s.Position - 1);

					oWriter.Flush();
					s.Flush();
					oWriter=null;
 
				}
				dr.Close();
				dr=null;
			} catch (Exception e) {
				NSCCommon.ShowError(e.ToString(), "CommonLoad: Error loading from " + TableName);
			}
			NSCCommon.CloseSQLConnection(ref conn);

			return size ;
		}

		public virtual int SaveToBlob( string fieldName, string filename) {
			int size=0;
			try {
				FileStream s=new FileStream(filename,FileMode.Open,FileAccess.Read);
				size= SaveToBlob(fieldName, s);
				s.Close();
			} catch (Exception e) {
				size=0;
				NSCCommon.ShowError(e.ToString(), "SaveToBlob: Error saving to " + TableName);
			}
			return size;
		}
		public virtual int SaveToBlob( string fieldName, Stream s) {
			int size=0;
			SqlConnection conn = NSCCommon.OpenSQLConnection(ConnectionString);  
			if (conn==null) size= 0;

			// Resetting the column to the single byte 0x0 discards old content; the new data is
			// then inserted in front of that byte, which LoadFromBlob drops again.
			SqlCommand myCommand = new SqlCommand("update " + TableName + " set " + fieldName + " = 0x0 where " + idField + " = " + idValue.ToString()  , conn);
			SqlCommand myCommand2 = new SqlCommand("SELECT @Pointer = TEXTPTR(" + fieldName +  ") FROM " + TableName  + " where " + idField + " = " + idValue.ToString(), conn);

			SqlParameter oParam = myCommand2.Parameters.Add("@Pointer", SqlDbType.Binary, 16);
			oParam.Direction = ParameterDirection.Output;

			try {
				myCommand.ExecuteNonQuery();
				myCommand2.ExecuteNonQuery() ;
	
		
				Int32 length = 128;			// Size of the BLOB buffer.
				// In this UPDATETEXT form @Offset is where the data goes in and the 0 means
				// nothing is deleted, so each chunk is appended after the one before.
				string blobUpdateText = "UPDATETEXT " + TableName.Trim() +"." +fieldName.Trim() +" @Pointer @Offset 0 @Bytes";
				SqlCommand myCommand3 = new SqlCommand( blobUpdateText, conn );		

				SqlParameter oParam2 = myCommand3.Parameters.Add("@Pointer", SqlDbType.Binary, 16);
				oParam2.Value = (byte[]) oParam.Value ;
				SqlParameter oParam3 = myCommand3.Parameters.Add("@Bytes", SqlDbType.Binary, length);
				SqlParameter oParam4 = myCommand3.Parameters.Add("@Offset", SqlDbType.Int);
				oParam4.Value = 0 ;

				s.Position=0;
	
				BinaryReader br=new BinaryReader(s);
				byte[] buffer=br.ReadBytes(length);
				int startIndex=0;
	
				// Continue reading and writing while there are bytes beyond the size of the buffer.
				while (buffer.Length != 0) {
					// BLOB Buffer
					oParam3.Value = buffer;
		
					// Execute the command.
					myCommand3.ExecuteNonQuery();
					// Only the last chunk can be shorter: a 300-byte stream goes in at offsets 0,
					// 128 and 256 with 128, 128 and 44 bytes, and size ends at 300.
					startIndex += length;
					size+=buffer.Length;

					// Set the offset parameter.
					oParam4.Value = startIndex;
	
					// Continue reading and writing...
					buffer=br.ReadBytes(length);
				}
				br.Close();
				conn.Close();
			} catch (Exception e) {
				size=0;
				NSCCommon.ShowError(e.ToString()+"\r\n SQL:"+myCommand2.CommandText, "SaveToBlob: Error saving to " + TableName);
			}
			NSCCommon.CloseSQLConnection(ref conn);

			return size;
		}

		/// <summary>
		/// Leaves just the 0x0 byte, which LoadFromBlob reads as one byte and writes nothing for,
		/// returning 1.
		/// </summary>
		public virtual bool EmptyBlob(string fieldName) {
			bool ret=true;

			SqlConnection conn = NSCCommon.OpenSQLConnection(ConnectionString);  

			if (conn==null) ret=false; 

			SqlCommand myCommand = new SqlCommand("update " + TableName + " set " + fieldName + " = 0x0 where " + idField + " = " + idValue.ToString()  , conn);

			try {
				myCommand.ExecuteNonQuery();
		
			} catch (Exception e) {
				ret=false;
				NSCCommon.ShowError(e.ToString()+"\r\n SQL:"+myCommand.CommandText, "EmptyBlob: Error saving to " + TableName);
			}
			NSCCommon.CloseSQLConnection(ref conn);

			return ret;
		}
	}

}
