using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace AlbeDex
{
	public class CreateDB
	{


		string dataSource="";
		string dbName="";
		string connString="";
		SqlConnection conn=null;



		public CreateDB(string dataSource, string dbName)
		{
			this.dataSource=dataSource;
			this.dbName=dbName;
			connString="Data Source= " +dataSource+ "; Integrated Security=SSPI; Initial Catalog=" + dbName + ";";
			conn=new SqlConnection(connString);
		}

		public int connect() {
			if (conn.State!=ConnectionState.Open) {
				try {
					conn.Open();			
				} catch (Exception e) {
					MessageBox.Show(e.Message, "DBCreate->Connect");
					return 1;
				}
			}

			return 0;
		}

		public int disconnect() {

			if (conn.State==ConnectionState.Open) {
				try {
					conn.Close();			
				} catch (Exception e) {
					MessageBox.Show(e.Message, "DBCreate->Disonnect");
					return 1;
				}
			}
			return 0;
		}

		//this routine get a particular command and try to run it on the active database.
		public int runCommand(string commandText) {
			SqlCommand command= new SqlCommand();
			command.CommandTimeout=NSCDBClass2.TIMEOUT;
			int ret=0;
			try {
				
				command.Connection=conn;
				command.CommandType = CommandType.Text;
				command.CommandText = commandText;
				command.ExecuteNonQuery();
			} catch (Exception e) {
				System.Windows.Forms.MessageBox.Show(e.ToString()+ " ORIGINAL COMMAND: " + commandText, "DBCreate->RunCommand");
				ret=1; //Error.
			} finally {
				command.Dispose();	
			}
			return ret;
		}

		//this is a routine that creates a particular database based on the string information give to the constructor.
		public int createDataBase() {

			//creating a server connection. 
			string connString="Data Source= " + dataSource + "; Integrated Security=SSPI" ;
			SqlConnection serverConnection = new SqlConnection(connString) ;
			SqlCommand command= new SqlCommand();
			command.CommandTimeout=NSCDBClass2.TIMEOUT;
			int ret=0;
			try {
				serverConnection.Open();
				command.Connection = serverConnection;
				command.CommandType = CommandType.Text;

				command.CommandText=@"IF not EXISTS (SELECT 1 FROM sysdatabases (NOLOCK) WHERE name = @dbName )
										BEGIN
											create database [" + dbName.Replace("]", "]]") + @"]
										END
									";
				command.Parameters.AddWithValue("@dbName", dbName);
				command.ExecuteNonQuery();



			} catch (Exception e) {
				MessageBox.Show(e.ToString());
				ret=1; //Error.
			} finally {
				command.Dispose();
				serverConnection.Close();
				serverConnection.Dispose();
			}
			return ret;
		}

		public int createIniTables(string sqlFileName) {
		
			//this will create or use the database if already exist.
			int r=createDataBase();

			if (r!=0) return r; //return the error.

			//connect to database.
			r=connect();
			if (r!=0) return r; //return the error.

			
			//read sqlfile into string.
			System.IO.FileStream f=null;
			System.IO.StreamReader s=null;

			string sqlCommandPlus="";

			try {
				f = new System.IO.FileStream(sqlFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				s = new System.IO.StreamReader(f);
				sqlCommandPlus=s.ReadToEnd();
			} catch (Exception e) {
				MessageBox.Show(e.ToString(), "CreateDB->CreateIniTables->Opening SQL File");
				r=1; //Error.
			} finally {
				try{
					s.Close();
					f.Close();
				} catch (Exception e) {
					MessageBox.Show(e.ToString(), "CreateDB->CreateIniTables->Closing SQL File");
				}
			}

			//split string into seperate command sqlstrings,seperated by GO command.
			string[] sqlCommands=Regex.Split(sqlCommandPlus, @"^\s*GO\s*$", RegexOptions.Multiline);

			//for each sql command ...
			foreach(string sqlCommand in sqlCommands) {
				if (sqlCommand.Trim()==""){
					continue;
				}

				//run it.
				r=runCommand(sqlCommand);

				//if error return that error.
				if (r!=0) return r; //return the error.
			}
			//if no error return 0.
			return r;
		}
	}
}
