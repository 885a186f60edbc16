/*
 * Creates a SQL Server database for the application and fills it with its starting data, using
 * T-SQL scripts held as string constants. CreateDBandPopulate is the entry point and runs three
 * steps in order. First it gives each SQL Server service account full control of the target
 * folder. Then CreateDB runs over a connection to master, creates the data and log files and
 * builds the schema. Last, Populate runs over a connection string made by putting the new database
 * name in place of "master". Placeholders in the scripts are filled by plain string replacement,
 * with bracket or quote escaping where values land in identifiers or literals. restartSqlServer is
 * a separate helper that stops and restarts running SQL Server services; the class keeps no state
 * between calls.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.AccessControl;
using System.ServiceProcess;

namespace SyreVan.classes
{
    /// <summary>
    /// Summary description for clCreateDB.
    /// </summary>
    public static class clCreateDB
    {
        /// <summary>
        /// Runs the steps in an order that matters. The folder rights must be in place before
        /// CREATE DATABASE asks the SQL Server service to write the .MDF and _log.LDF files there.
        /// Populate needs the tables that CreateDB builds. connString must name the master
        /// database, because GetDBConnectionString looks for the text "master" in it.
        /// appPathandFile is a path without extension: for "C:\Data\Shop" the folder is "C:\Data"
        /// and the files become C:\Data\Shop.MDF and C:\Data\Shop_log.LDF. If any step throws, the
        /// later steps do not run, and whatever was already created stays in place.
        /// </summary>
        public static void CreateDBandPopulate(string connString, string dbName, string appPathandFile, string friendlyName)
        {
            // Path.GetDirectoryName removes the last path segment, so "C:\Data\Shop" gives
            // "C:\Data". A bare name with no folder gives an empty string, and a root such as
            // "C:\" gives null. DirectoryInfo throws for both, so the database is never created.
            // Only the folder's permissions are changed here; the files themselves are created
            // later by the server, under its own account.
            ChangeFolderSecurity(Path.GetDirectoryName(appPathandFile));

            //Create DB
            CreateDB(connString, dbName, appPathandFile);

            // CreateDB builds this same database connection string internally but does not return
            // it, so it is built again here. It is the connection Populate runs on, and Populate
            // also stores it as text in the dbCompany row. For "Data Source=.\SQLEXPRESS;Initial
            // Catalog=master;Integrated Security=True" and dbName "Shop", Populate gets
            // "...Initial Catalog=Shop;...".
            Populate(GetDBConnectionString(connString, dbName), friendlyName);
        }

		/// <summary>
		/// Restarts every running service whose name is exactly MSSQL$SQLEXPRESS or MSSQLSERVER.
		/// Each one is stopped and then started again, with up to one minute allowed for each
		/// change of state. Other named instances are not touched, even though ChangeFolderSecurity
		/// grants rights to them too. The process needs permission to control services. Without it,
		/// Stop throws, and the catch block decides what the caller sees. The method returns only
		/// after every matching service has been handled, so with two matches the call can block
		/// for up to about four minutes.
		/// </summary>
		public static void restartSqlServer(bool showErrorMessage)
		{
			// GetServices lists the services installed on the local machine when it is called. The
			// loop then works through that list, so a service installed afterwards is not seen.
			ServiceController[] services = ServiceController.GetServices();
			// Both names can be present on one machine, for example a default instance next to an
			// SQLEXPRESS instance. In that case they are restarted one after the other, in the
			// order GetServices returns them. A failure on the first one does not stop the second
			// unless showErrorMessage turns it into a thrown exception.
			foreach (ServiceController service in services)
			{
				// Services that are already stopped are skipped and stay stopped. Calling Stop on
				// a service that is not running would throw InvalidOperationException.
				if (service.Status == ServiceControllerStatus.Running)
				{
					// The == comparison is ordinal and case-sensitive, so a service reported as
					// "mssqlserver" would not match. Only these two exact names qualify.
					// ChangeFolderSecurity uses a StartsWith("MSSQL$") test and so covers any
					// named instance.
					if (service.ServiceName == "MSSQL$SQLEXPRESS" || service.ServiceName == "MSSQLSERVER")
					{
						// The stop, wait, start, wait steps share one try block. A failure at any
						// step skips the rest for this service. A service that stopped but then
						// failed to start is left stopped.
						try
						{
							// Stop only sends the stop request and returns at once.
							// ServiceController.Stop also stops the services that depend on this
							// one, but the Start call below starts only this service, so those
							// dependents stay stopped after the restart.
							service.Stop();
							// The wait is needed because Start throws InvalidOperationException
							// while the service is still stopping. If the service has not reached
							// Stopped within one minute, WaitForStatus throws
							// System.ServiceProcess.TimeoutException, which the catch block below
							// handles.
							service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
							// Start is requested only after the Stopped state has been confirmed.
							// Like Stop, it returns before the service is actually running.
							service.Start();
							// Waiting for Running means that when the method returns, the server
							// is accepting connections again, unless the one-minute timeout throws
							// first. Code that connects right after this call relies on the wait.
							service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
						}
						catch(Exception e)
						{
							// When showErrorMessage is false, the failure is swallowed. The loop
							// moves on to the next service, and the caller gets no sign that this
							// restart failed.
							if(showErrorMessage)
							{
								// Only the caught exception's message text is copied into the new
								// exception. Its type and stack trace are not kept, so callers
								// cannot catch, for example, TimeoutException or
								// InvalidOperationException by type. The throw also leaves the
								// loop, so any services later in the list are not restarted.
								throw(new Exception("Error in Class ServiceSwitch.StopAllSQLServices " +e.Message)); 
							}
						}
					}
				}
			}
		}

        #region changeFolderSecurity
        /// <summary>
        /// Grants a FullControl allow rule to the NT SERVICE virtual account of each installed SQL
        /// Server service. That means MSSQLSERVER for a default instance and MSSQL$&lt;name&gt; for
        /// each named instance, whether or not the service is running. The rule is built with the
        /// constructor that takes no inheritance flags, so it is set on the folder entry itself.
        /// Rules are added to whatever ACL the folder already has; nothing is removed. If no SQL
        /// Server service is installed, the ACL is written back unchanged.
        /// </summary>
        private static void ChangeFolderSecurity(string path)
        {
            // On a platform other than Win32NT the method does nothing, and the database files are
            // created under whatever permissions the folder already has.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Throws if the path string is empty or null. A folder that does not exist is not
                // created here; reading its access control then throws.
                DirectoryInfo myDirInfo = new DirectoryInfo(path);

                // Reads the folder's current access rules so that the new rules are added to them
                // instead of replacing them. Calling SetAccessControl with a freshly built
                // DirectorySecurity would drop the existing entries.
                DirectorySecurity dSecurity = myDirInfo.GetAccessControl();

                // The SQL Server service writes the database files here: its own account gets the rights.
                foreach (ServiceController service in ServiceController.GetServices())
                    if (service.ServiceName == "MSSQLSERVER" || service.ServiceName.StartsWith("MSSQL$"))
                        dSecurity.AddAccessRule(new FileSystemAccessRule(@"NT SERVICE\" + service.ServiceName, FileSystemRights.FullControl, AccessControlType.Allow));
                // The account names are resolved to security identifiers when the ACL is written.
                // A name that no account matches makes this call throw, and so does a caller that
                // lacks the right to change the folder's permissions. In both cases
                // CreateDBandPopulate stops before any database is created.
                myDirInfo.SetAccessControl(dSecurity);
            }
        }
        #endregion changeFolderSecurity

		/// <summary>
		/// Replace db name with dbName in connection string
		/// </summary>
		private static string GetDBConnectionString(string connString, string dbName)
		{
			// Finds the first "master" in any letter case, then takes the six characters exactly
			// as they are written there. Because string.Replace is ordinal, every occurrence of
			// that exact spelling is then replaced with dbName, while other spellings are left
			// alone. For "Server=.;Database=Master;Trusted_Connection=True" and dbName "Shop", the
			// result is "Server=.;Database=Shop;Trusted_Connection=True". If "master" does not
			// occur at all, IndexOf returns -1 and Substring throws ArgumentOutOfRangeException. A
			// connection string without "master" therefore cannot be used with CreateDB or
			// CreateDBandPopulate.
			connString = connString.Replace(connString.Substring(connString.IndexOf("master", StringComparison.OrdinalIgnoreCase), 6), dbName);
			return connString;
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a quoted SQL literal
		/// </summary>
		private static string EscapeSqlLiteral(string value)
		{
			// For "O'Brien" it returns "O''Brien", which sits inside N'...' as a single
			// apostrophe. Null passes through as null. string.Replace would then see a null value
			// and throw, so callers that pass null fail at the substitution step instead of here.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Doubles closing brackets so the value can sit inside a bracketed SQL identifier
		/// </summary>
		private static string EscapeSqlIdentifier(string value)
		{
			// For "Shop]1" it returns "Shop]]1", so [Shop]]1] in the script names a database
			// called Shop]1. Without this doubling, the first ] would close the identifier and the
			// rest of the name would be read as script text. Null passes through as null.
			return value == null ? null : value.Replace("]", "]]");
		}

        #region createDB
		/// <summary>
		/// Runs two scripts. The first goes over connString as given, which must point at master,
		/// and creates and configures the database. The second goes over the derived connection to
		/// the new database and creates all tables, views, functions, procedures, defaults and
		/// foreign keys. CREATE DATABASE fails if a database with this name already exists, or if
		/// files with these names are already in the folder. If the first script succeeds and the
		/// second fails, an empty database is left behind and the method throws no rollback of its
		/// own.
		/// </summary>
		public static void CreateDB(string connString, string dbName, string appPathandFile)
        {
            // Creates the database with fixed logical file names, 'Accountant' and
            // 'Accountant_log'. Logical names only have to be unique within one database, so
            // several databases on one server can share them. COLLATE ARABIC_CI_AS makes text
            // comparison case-insensitive, and that affects the unique indexes created later. The
            // full-text call runs only when FULLTEXTSERVICEPROPERTY reports that the feature is
            // installed. RECOVERY SIMPLE, AUTO_CLOSE ON and AUTO_SHRINK ON are set here. Lines
            // starting with -- are skipped by the server. The closing USE switches to the new
            // database for anything else the runner sends on the same connection.
            string sqlStr = @"
use master
GO
/****** Object:  Database [{0}]    Script Date: 07/18/2011 15:09:23 ******/
CREATE DATABASE [{0}] ON  PRIMARY 
( NAME = N'Accountant', FILENAME = N'{1}.MDF' , SIZE = 4224KB , MAXSIZE = UNLIMITED, FILEGROWTH = 10%)
 LOG ON 
( NAME = N'Accountant_log', FILENAME = N'{1}_log.LDF' , SIZE = 504KB , MAXSIZE = UNLIMITED, FILEGROWTH = 10%)
COLLATE ARABIC_CI_AS
GO
--ALTER DATABASE [{0}] SET COMPATIBILITY_LEVEL = 80
GO
IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled'))
begin
EXEC [{0}].[dbo].[sp_fulltext_database] @action = 'disable'
end
GO
ALTER DATABASE [{0}] SET ANSI_NULL_DEFAULT OFF
GO
ALTER DATABASE [{0}] SET ANSI_NULLS OFF
GO
ALTER DATABASE [{0}] SET ANSI_PADDING OFF
GO
ALTER DATABASE [{0}] SET ANSI_WARNINGS OFF
GO
ALTER DATABASE [{0}] SET ARITHABORT OFF
GO
ALTER DATABASE [{0}] SET AUTO_CLOSE ON
GO
ALTER DATABASE [{0}] SET AUTO_CREATE_STATISTICS ON
GO
ALTER DATABASE [{0}] SET AUTO_SHRINK ON
GO
ALTER DATABASE [{0}] SET AUTO_UPDATE_STATISTICS ON
GO
ALTER DATABASE [{0}] SET CURSOR_CLOSE_ON_COMMIT OFF
GO
ALTER DATABASE [{0}] SET CURSOR_DEFAULT  GLOBAL
GO
ALTER DATABASE [{0}] SET CONCAT_NULL_YIELDS_NULL OFF
GO
ALTER DATABASE [{0}] SET NUMERIC_ROUNDABORT OFF
GO
ALTER DATABASE [{0}] SET QUOTED_IDENTIFIER OFF
GO
ALTER DATABASE [{0}] SET RECURSIVE_TRIGGERS ON
GO
ALTER DATABASE [{0}] SET  DISABLE_BROKER
GO
ALTER DATABASE [{0}] SET AUTO_UPDATE_STATISTICS_ASYNC OFF
GO
ALTER DATABASE [{0}] SET DATE_CORRELATION_OPTIMIZATION OFF
GO
ALTER DATABASE [{0}] SET TRUSTWORTHY OFF
GO
ALTER DATABASE [{0}] SET ALLOW_SNAPSHOT_ISOLATION OFF
GO
ALTER DATABASE [{0}] SET PARAMETERIZATION SIMPLE
GO
ALTER DATABASE [{0}] SET READ_COMMITTED_SNAPSHOT OFF
GO
--ALTER DATABASE [{0}] SET HONOR_BROKER_PRIORITY OFF
GO
ALTER DATABASE [{0}] SET  READ_WRITE
GO
ALTER DATABASE [{0}] SET RECOVERY SIMPLE
GO
ALTER DATABASE [{0}] SET  MULTI_USER
GO
ALTER DATABASE [{0}] SET PAGE_VERIFY TORN_PAGE_DETECTION
GO
ALTER DATABASE [{0}] SET DB_CHAINING OFF
GO
USE [{0}]
GO";
			// {0} stands inside square brackets, so dbName gets bracket escaping. {1} stands
			// inside N'...' file name literals, so appPathandFile gets quote escaping. With dbName
			// "Shop" and appPathandFile "C:\Data\Shop", the script creates [Shop] with files
			// C:\Data\Shop.MDF and C:\Data\Shop_log.LDF. Because {0} is replaced first, any
			// literal "{1}" text inside dbName would then be replaced by the path.
			sqlStr = sqlStr.Replace("{0}", EscapeSqlIdentifier(dbName)).Replace("{1}", EscapeSqlLiteral(appPathandFile));

			// The script is made of GO-separated batches. GO is a client-side separator, not a
			// T-SQL statement, so the whole text cannot be sent as one SqlCommand. It is handed to
			// AlbeDex.NSCDBUpdate.RunMultipleCommands together with the connection string as the
			// caller passed it, still pointing at master, because the database cannot be the
			// connection target until it exists.
			AlbeDex.NSCDBUpdate.RunMultipleCommands(connString, sqlStr);

			// From here on, the connection opens the new database itself. The next script creates
			// its objects under dbo without naming a database, so they land in whatever database
			// the connection opens. Running it over the master connection would put every table
			// into master.
			connString = GetDBConnectionString(connString, dbName);

			// The script is ordered so that every object exists before anything refers to it.
			// Tables come first. dvOnAccount is created after dbTransactionItems and
			// dbOnAccountDetails. MinDecimal and MaxDecimal come before CalculateBoughtPrice,
			// which calls them, and AvailableFrom comes before CalculateAvailableFrom. Defaults,
			// check constraints and foreign keys come last. In dbSaleProp and dbPreSaleProp,
			// Remaining is count+usedfrom, so count 10 with UsedFrom -3 gives 7.
			// UnitPriceAfterDiscount is unitprice-discount/abs(count), so price 100, discount 20
			// and count -4 give 100-20/4 = 95.
			sqlStr = @"
/****** Object:  User [nsadmin]    Script Date: 07/18/2011 15:09:24 ******/
--IF EXISTS (select name from sys.sysusers where name = N'nsadmin')
--drop user [nsadmin];
GO
--CREATE USER [nsadmin] from login nsadmin
GO
--exec sp_addrolemember 'db_owner', nsadmin
GO
/****** Object:  User [ASPNET]    Script Date: 07/18/2011 15:09:24 ******/
--CREATE USER [ASPNET] WITH DEFAULT_SCHEMA=[ASPNET]
GO
/****** Object:  Schema [ASPNET]    Script Date: 07/18/2011 15:09:24 ******/
--CREATE SCHEMA [ASPNET] AUTHORIZATION [ASPNET]
GO
/****** Object:  Table [dbo].[dbSaleProp]    Script Date: 07/18/2011 15:09:26 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbSaleProp](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[UnitPrice] [decimal](18, 4) NOT NULL,
	[Discount] [decimal](18, 4) NOT NULL,
	[Count] [decimal](18, 4) NOT NULL,
	[departmentId] [int] NOT NULL,
	[fromId] [int] NOT NULL,
	[Returned] [bit] NOT NULL,
	[canMerge] [bit] NOT NULL,
	[Prop1] [nvarchar](4000) NOT NULL,
	[Prop2] [nvarchar](4000) NOT NULL,
	[Prop3] [nvarchar](4000) NOT NULL,
	[Prop4] [nvarchar](4000) NOT NULL,
	[Prop5] [nvarchar](4000) NOT NULL,
	[Prop6] [nvarchar](4000) NOT NULL,
	[Prop7] [nvarchar](4000) NOT NULL,
	[Prop8] [nvarchar](4000) NOT NULL,
	[Prop9] [nvarchar](4000) NOT NULL,
	[Prop10] [nvarchar](4000) NOT NULL,
	[UsedFrom] [decimal](18, 4) NOT NULL,
	[Remaining]  AS ([count]+[usedfrom]),
	[UnitPriceAfterDiscount]  AS ([unitprice]-[discount]/abs([count])),
	[AvailableFromManualCalc] [decimal](18, 4) NOT NULL,
	[Profit] [decimal](18, 4) NULL,
 CONSTRAINT [PK_dbSaleProp] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[NSSystem]    Script Date: 07/18/2011 15:09:26 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[NSSystem](
	[Version] [int] NULL,
	[CustomVersion] [int] NOT NULL,
	[webVersion] [int] NOT NULL
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[mydebug]    Script Date: 07/18/2011 15:09:26 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[mydebug](
	[debug] [nvarchar](max) NULL
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[DBPerson]    Script Date: 07/18/2011 15:09:26 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[DBPerson](
	[id] [int] IDENTITY(1000,1) NOT NULL,
	[firstName] [nvarchar](150) NOT NULL,
	[lastName] [nvarchar](150) NOT NULL,
	[middleName] [nvarchar](10) NULL,
	[company] [nvarchar](50) NULL,
	[jobTitle] [nvarchar](50) NULL,
	[comment] [ntext] NULL,
	[picture] [nvarchar](255) NULL,
	[title] [nvarchar](50) NULL,
	[nickName] [nvarchar](250) NULL,
	[ownerId] [int] NOT NULL,
	[TaxId] [nvarchar](50) NOT NULL,
	[IsMarketer] [bit] NOT NULL,
	[MarketerStartDate] [datetime] NOT NULL,
	[MarketerComment] [nvarchar](2000) NOT NULL,
	[IsEmployee] [bit] NOT NULL,
	[EmployeeStartDate] [datetime] NOT NULL,
	[EmployeeComment] [nvarchar](2000) NOT NULL,
	[IsShareHolder] [bit] NOT NULL,
	[ShareHolderComment] [nvarchar](2000) NOT NULL,
	[SalaryPeriod] [int] NOT NULL,
	[Salary] [decimal](18, 4) NOT NULL,
	[TempPerson] [bit] NOT NULL,
	[Credit] [decimal](18, 4) NOT NULL,
 CONSTRAINT [PK_DBPerson] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX [IX_DBPerson] ON [dbo].[DBPerson] 
(
	[nickName] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX [IX_DBPerson_1] ON [dbo].[DBPerson] 
(
	[ownerId] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX [IX_DBPerson_2] ON [dbo].[DBPerson] 
(
	[firstName] ASC,
	[lastName] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbPayDepositDetails]    Script Date: 07/18/2011 15:09:26 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbPayDepositDetails](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[BankDocNo] [nvarchar](50) NOT NULL,
	[BankBranch] [nvarchar](50) NOT NULL,
	[BankName] [nvarchar](50) NOT NULL,
	[BankAccountNo] [nvarchar](50) NOT NULL,
	[NameOnAccount] [nvarchar](50) NOT NULL,
 CONSTRAINT [PK_dbPayDepositDetails] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbOnAccountDetails]    Script Date: 07/18/2011 15:09:26 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbOnAccountDetails](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[DueDate] [datetime] NOT NULL,
	[PaymentNo] [int] NOT NULL,
	[TheSamePerson] [bit] NOT NULL,
	[BatchNo] [int] NOT NULL,
 CONSTRAINT [PK_dbPayRec] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX [IX_dbPayRec] ON [dbo].[dbOnAccountDetails] 
(
	[BatchNo] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbTransactionItems]    Script Date: 07/18/2011 15:09:26 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbTransactionItems](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[transId] [int] NOT NULL,
	[AccId] [int] NOT NULL,
	[Amount] [decimal](18, 4) NOT NULL,
	[Comment] [nvarchar](250) NOT NULL,
	[detailsId] [int] NOT NULL,
	[Type] [int] NOT NULL,
	[PersonId] [int] NOT NULL,
	[DetailsType] [int] NOT NULL,
	[AutoGeneratedItem] [bit] NOT NULL,
	[externaldocNo] [nvarchar](50) NOT NULL,
	[batch] [smallint] NOT NULL,
	[DepartmentId] [int] NOT NULL,
 CONSTRAINT [PK_dbTransactionItems] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX [IX_dbTransactionItems] ON [dbo].[dbTransactionItems] 
(
	[transId] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX [IX_dbTransactionItems_1] ON [dbo].[dbTransactionItems] 
(
	[AccId] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX [IX_dbTransactionItems_2] ON [dbo].[dbTransactionItems] 
(
	[detailsId] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX [IX_dbTransactionItems_3] ON [dbo].[dbTransactionItems] 
(
	[PersonId] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
/****** Object:  View [dbo].[dvOnAccount]    Script Date: 07/18/2011 15:09:27 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE VIEW [dbo].[dvOnAccount]
AS
SELECT     dbo.dbTransactionItems.id, dbo.dbTransactionItems.transId, dbo.dbTransactionItems.AccId, dbo.dbTransactionItems.Amount, dbo.dbTransactionItems.Comment, 
                      dbo.dbTransactionItems.detailsId, dbo.dbTransactionItems.Type, dbo.dbTransactionItems.PersonId, dbo.dbTransactionItems.DetailsType, 
                      dbo.dbTransactionItems.AutoGeneratedItem, dbo.dbTransactionItems.externaldocNo, dbo.dbTransactionItems.batch, ISNULL(paybalance.id, 0) AS payid, 
                      dbo.dbOnAccountDetails.DueDate, dbo.dbOnAccountDetails.PaymentNo, ISNULL(paybalance.transId, 0) AS payTransId
FROM         dbo.dbTransactionItems INNER JOIN
                      dbo.dbOnAccountDetails ON dbo.dbOnAccountDetails.id = dbo.dbTransactionItems.detailsId LEFT OUTER JOIN
                      dbo.dbTransactionItems AS paybalance ON paybalance.detailsId = dbo.dbTransactionItems.id AND paybalance.Type = 120
WHERE     (dbo.dbTransactionItems.Type = 30)
GO

--comment 1



/****** Object:  Table [dbo].[dbNotes]    Script Date: 07/18/2011 15:09:27 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbNotes](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[SerialNo] [nvarchar](3000) NOT NULL,
 CONSTRAINT [PK_dbNotes] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbCompany]    Script Date: 07/18/2011 15:09:27 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbCompany](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[personId] [int] NOT NULL,
	[companyName] [nvarchar](250) NOT NULL,
	[connectionString] [nvarchar](250) NOT NULL,
 CONSTRAINT [PK_dbCompany] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbCheckRec]    Script Date: 07/18/2011 15:09:27 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbCheckRec](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[CheckNo] [decimal](18, 0) NOT NULL,
	[amount] [decimal](18, 4) NOT NULL,
	[DueDate] [datetime] NOT NULL,
	[OperationDate] [datetime] NOT NULL,
	[OrderOf] [nvarchar](200) NOT NULL,
	[Notes] [nvarchar](300) NOT NULL,
	[Status] [int] NOT NULL,
	[BankName] [nvarchar](200) NOT NULL,
	[BankBranch] [nvarchar](200) NOT NULL,
	[RoutingNo] [nvarchar](100) NOT NULL,
	[NameOnAccount] [nvarchar](150) NOT NULL,
	[returned] [bit] NOT NULL,
	[ReturnedDate] [datetime] NOT NULL,
	[BankId] [int] NOT NULL,
	[InBank] [bit] NOT NULL,
	[InBankDate] [datetime] NOT NULL,
	[FromPerson] [int] NOT NULL,
	[ToPerson] [int] NOT NULL,
 CONSTRAINT [PK_dbCheckRec] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbPreSaleProp]    Script Date: 07/18/2011 15:09:27 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbPreSaleProp](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[UnitPrice] [decimal](18, 4) NOT NULL,
	[Discount] [decimal](18, 4) NOT NULL,
	[Count] [decimal](18, 4) NOT NULL,
	[departmentId] [int] NOT NULL,
	[fromId] [int] NOT NULL,
	[Returned] [bit] NOT NULL,
	[canMerge] [bit] NOT NULL,
	[Prop1] [nvarchar](4000) NOT NULL,
	[Prop2] [nvarchar](4000) NOT NULL,
	[Prop3] [nvarchar](4000) NOT NULL,
	[Prop4] [nvarchar](4000) NOT NULL,
	[Prop5] [nvarchar](4000) NOT NULL,
	[Prop6] [nvarchar](4000) NOT NULL,
	[Prop7] [nvarchar](4000) NOT NULL,
	[Prop8] [nvarchar](4000) NOT NULL,
	[Prop9] [nvarchar](4000) NOT NULL,
	[Prop10] [nvarchar](4000) NOT NULL,
	[UsedFrom] [decimal](18, 4) NOT NULL,
	[Remaining]  AS ([count]+[usedfrom]),
	[UnitPriceAfterDiscount]  AS ([unitprice]-[discount]/abs([count])),
	[AvailableFromManualCalc] [decimal](18, 4) NOT NULL,
	[Profit] [decimal](18, 4) NULL,
 CONSTRAINT [PK_dbPreSaleProp] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[DBPrdGroup]    Script Date: 07/18/2011 15:09:27 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[DBPrdGroup](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[name] [nvarchar](50) NOT NULL,
	[Comment] [nvarchar](255) NOT NULL,
 CONSTRAINT [PK_DBPrdGroup] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbAppSettings]    Script Date: 07/18/2011 15:09:27 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbAppSettings](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[SerializedProps] [nvarchar](max) NOT NULL,
	[userId] [int] NOT NULL,
 CONSTRAINT [PK_dbAppSettings] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbAccount]    Script Date: 07/18/2011 15:09:27 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbAccount](
	[id] [int] IDENTITY(6010,1) NOT NULL,
	[Name] [nvarchar](100) NOT NULL,
	[number] [nvarchar](20) NOT NULL,
	[DataType] [int] NOT NULL,
	[TypeId] [int] NOT NULL,
	[ParentId] [int] NOT NULL,
	[Comment] [nvarchar](300) NOT NULL,
	[AccAccountType] [int] NOT NULL,
	[NumberPre] [nvarchar](50) NOT NULL,
	[accBalanceSheetType] [int] NOT NULL,
	[prop1] [nchar](200) NOT NULL,
	[prop2] [nchar](200) NOT NULL,
	[prop3] [nchar](200) NOT NULL,
	[prop4] [nchar](200) NOT NULL,
	[prop5] [nchar](200) NOT NULL,
	[isDefault] [bit] NOT NULL,
	[membersCodeLen] [int] NOT NULL,
	[BalanceType] [int] NOT NULL,
	[BalanceEnforcement] [int] NOT NULL,
	[NickName] [nvarchar](50) NOT NULL,
	[SerializedProps] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_dbAccount] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY],
 CONSTRAINT [IX_dbAccount] UNIQUE NONCLUSTERED 
(
	[NumberPre] ASC,
	[number] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY],
 CONSTRAINT [IX_dbAccount_1] UNIQUE NONCLUSTERED 
(
	[NumberPre] ASC,
	[Name] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbMessages]    Script Date: 07/18/2011 15:09:27 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbMessages](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[filename] [nvarchar](250) NOT NULL,
	[repeatIntervalDays] [int] NOT NULL,
	[canDismiss] [bit] NOT NULL,
	[importance] [int] NOT NULL,
	[minVersionRequired] [bigint] NOT NULL,
	[title] [nvarchar](450) NOT NULL,
	[typeId] [int] NOT NULL,
	[startDate] [datetime] NOT NULL,
	[endDate] [datetime] NOT NULL,
	[showTillDismissed] [bit] NOT NULL,
	[showAutomatically] [bit] NOT NULL,
	[detailId] [bigint] NOT NULL,
	[Partner] [int] NOT NULL,
 CONSTRAINT [PK_dbMessages] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[DBGroup]    Script Date: 07/18/2011 15:09:27 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[DBGroup](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[name] [nvarchar](50) NOT NULL,
	[ownerId] [int] NOT NULL,
	[Comment] [nvarchar](255) NOT NULL,
 CONSTRAINT [PK_DBGroup] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
CREATE UNIQUE NONCLUSTERED INDEX [IX_Name] ON [dbo].[DBGroup] 
(
	[name] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbDepartment]    Script Date: 07/18/2011 15:09:27 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbDepartment](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[Name] [nvarchar](100) NOT NULL,
	[NickName] [nvarchar](50) NOT NULL,
	[Comment] [nvarchar](300) NOT NULL,
 CONSTRAINT [PK_dbDepartment] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbDebitCardDetails]    Script Date: 07/18/2011 15:09:27 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbDebitCardDetails](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[CardNo] [nvarchar](50) NOT NULL,
 CONSTRAINT [PK_dbDebitCardDetails] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[DBProduct]    Script Date: 07/18/2011 15:09:27 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[DBProduct](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[Name] [nvarchar](150) NOT NULL,
	[NickName] [nvarchar](150) NOT NULL,
	[Code] [nvarchar](150) NOT NULL,
	[Comment] [nvarchar](1500) NOT NULL,
	[StroeId] [int] NOT NULL,
	[DepartmentId] [int] NOT NULL,
	[DecimalUnit] [bit] NOT NULL,
	[BigUnit] [nvarchar](150) NOT NULL,
	[Unit] [nvarchar](150) NOT NULL,
	[ConvertionRatio] [decimal](18, 4) NOT NULL,
	[BuyPrice] [decimal](18, 4) NOT NULL,
	[SellPrice] [decimal](18, 4) NOT NULL,
	[OtherSellPrices] [nvarchar](350) NOT NULL,
	[IsService] [bit] NOT NULL,
	[Taxable] [bit] NOT NULL,
	[minAvail] [decimal](18, 4) NOT NULL,
	[maxAvail] [decimal](18, 4) NOT NULL,
 CONSTRAINT [PK_DBProduct] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbProdProperty]    Script Date: 07/18/2011 15:09:27 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbProdProperty](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[InputType] [int] NOT NULL,
	[Label] [nvarchar](100) NOT NULL,
	[Hint] [nvarchar](200) NOT NULL,
	[DefaultValue] [nvarchar](3000) NOT NULL,
	[Options] [nvarchar](3000) NOT NULL,
	[AllowNegative] [bit] NOT NULL,
	[AllowDecimal] [bit] NOT NULL,
	[GroupProdBy] [bit] NOT NULL,
	[FieldName] [nvarchar](50) NOT NULL,
	[InBuy] [int] NOT NULL,
	[ForJob] [int] NOT NULL,
	[InSell] [int] NOT NULL,
	[ShowOrder] [int] NOT NULL,
	[ProductId] [int] NOT NULL
) ON [PRIMARY]
GO
/****** Object:  UserDefinedFunction [dbo].[MinDecimal]    Script Date: 07/18/2011 15:09:31 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE FUNCTION [dbo].[MinDecimal]
(
	@p1  decimal(18, 4),
	@p2  decimal(18, 4)
)
RETURNS decimal(18, 4)
AS
BEGIN
   return (case when (@p1 < @p2) then @p1 else @p2 end)
END
GO
/****** Object:  UserDefinedFunction [dbo].[MaxDecimal]    Script Date: 07/18/2011 15:09:31 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE FUNCTION [dbo].[MaxDecimal]
(
	@p1  decimal(18, 4),
	@p2  decimal(18, 4)
)
RETURNS decimal(18, 4)
AS
BEGIN
   return (case when (@p1 > @p2) then @p1 else @p2 end)
END
GO
/****** Object:  Table [dbo].[DBProductGroup]    Script Date: 07/18/2011 15:09:31 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[DBProductGroup](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[ProductID] [int] NOT NULL,
	[GroupID] [int] NOT NULL,
 CONSTRAINT [PK_DBProductGroup] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[DBUsers]    Script Date: 07/18/2011 15:09:31 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
SET ANSI_PADDING ON
GO
CREATE TABLE [dbo].[DBUsers](
	[PersonId] [int] NOT NULL,
	[Username] [nvarchar](50) NOT NULL,
	[Password] [nvarchar](50) NOT NULL,
	[perm] [varchar](100) NOT NULL,
	[forwardTel] [nvarchar](20) NOT NULL,
	[backupUser] [int] NOT NULL,
	[primaryEmail] [nvarchar](100) NOT NULL,
	[smsPhoneNo] [nvarchar](20) NOT NULL,
	[findMeNumbers] [nvarchar](200) NOT NULL,
	[VoiceName] [image] NOT NULL,
	[VoiceMailMsg] [image] NOT NULL,
	[Pin] [nvarchar](50) NOT NULL,
	[CurrentState] [int] NOT NULL,
	[CurrentInactiveStateId] [int] NOT NULL,
	[FirstNamePron] [nvarchar](100) NOT NULL,
	[LastNamePron] [nvarchar](100) NOT NULL,
	[NickNamePron] [nvarchar](100) NOT NULL,
	[FirstNameDigits] [nvarchar](15) NOT NULL,
	[LastNameDigits] [nvarchar](15) NOT NULL,
	[NickNameDigits] [nvarchar](15) NOT NULL,
	[Extension] [nvarchar](15) NOT NULL,
	[Ring] [nvarchar](250) NOT NULL,
	[SerializedProps] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_Users] PRIMARY KEY CLUSTERED 
(
	[PersonId] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
GO
SET ANSI_PADDING OFF
GO
CREATE UNIQUE NONCLUSTERED INDEX [IX_Username] ON [dbo].[DBUsers] 
(
	[Username] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbContacts]    Script Date: 07/18/2011 15:09:31 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbContacts](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[personId] [int] NOT NULL,
	[type] [int] NOT NULL,
	[contactValue] [nvarchar](255) NOT NULL,
	[comment] [nvarchar](255) NULL,
 CONSTRAINT [PK_dbContacts] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX [IX_dbContacts] ON [dbo].[dbContacts] 
(
	[personId] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[DBPersonGroup]    Script Date: 07/18/2011 15:09:31 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[DBPersonGroup](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[PersonID] [int] NOT NULL,
	[GroupID] [int] NOT NULL,
 CONSTRAINT [PK_DBPersonGroup] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbCheckBook]    Script Date: 07/18/2011 15:09:31 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbCheckBook](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[FirstNo] [decimal](18, 0) NOT NULL,
	[LastNo] [decimal](18, 0) NOT NULL,
	[BankId] [int] NOT NULL,
	[ReceiveDate] [datetime] NOT NULL,
 CONSTRAINT [PK_dbCheckBook] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  UserDefinedFunction [dbo].[PhoneNos]    Script Date: 07/18/2011 15:09:31 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE FUNCTION [dbo].[PhoneNos] 
( 
    @id int 
) 
RETURNS VARCHAR(8000) 
AS 
BEGIN 
    DECLARE @r VARCHAR(8000) 
    SELECT @r = ISNULL(@r+',', '') 
        + contactvalue  
        FROM dbo.dbContacts
        WHERE personid = @id and (type = 11 or type = 12)
    RETURN @r 
END
GO
/****** Object:  UserDefinedFunction [dbo].[MobileNos]    Script Date: 07/18/2011 15:09:31 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE FUNCTION [dbo].[MobileNos] 
( 
    @id int 
) 
RETURNS VARCHAR(8000) 
AS 
BEGIN 
    DECLARE @r VARCHAR(8000) 
    SELECT @r = ISNULL(@r+',', '') 
        + contactvalue  
        FROM dbo.dbContacts
        WHERE personid = @id and (type = 31 or type = 32)
    RETURN @r 
END
GO
/****** Object:  Table [dbo].[dbCheckPay]    Script Date: 07/18/2011 15:09:31 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbCheckPay](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[CheckNo] [decimal](18, 0) NOT NULL,
	[Amount] [decimal](18, 4) NOT NULL,
	[DueDate] [datetime] NOT NULL,
	[CashedDate] [datetime] NOT NULL,
	[OrderOf] [nvarchar](100) NOT NULL,
	[Notes] [nvarchar](100) NOT NULL,
	[CheckbookId] [int] NOT NULL,
	[Destroyed] [bit] NOT NULL,
	[Status] [int] NOT NULL,
	[Returned] [bit] NOT NULL,
	[ReturnedDate] [datetime] NOT NULL,
	[ToPerson] [int] NOT NULL,
 CONSTRAINT [PK_dbChecksPay] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbMessageUser]    Script Date: 07/18/2011 15:09:31 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbMessageUser](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[messageId] [int] NOT NULL,
	[userId] [int] NOT NULL,
	[showdate] [datetime] NOT NULL,
	[dismissed] [bit] NOT NULL,
 CONSTRAINT [PK_dbMessageUser] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
CREATE UNIQUE NONCLUSTERED INDEX [IX_dbMessageUser] ON [dbo].[dbMessageUser] 
(
	[messageId] ASC,
	[userId] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbTransactions]    Script Date: 07/18/2011 15:09:31 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbTransactions](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[Date] [datetime] NOT NULL,
	[Number] [int] NOT NULL,
	[amount] [decimal](18, 4) NOT NULL,
	[TransactionType] [int] NOT NULL,
	[Comment] [nvarchar](2000) NOT NULL,
	[UserId] [int] NOT NULL,
	[PersonId] [int] NOT NULL,
	[ExternalDocNo] [nvarchar](100) NOT NULL,
	[Marketer] [int] NOT NULL,
	[TransactionSubType] [int] NOT NULL,
	[secPersonId] [int] NOT NULL,
	[PersonName] [nvarchar](300) NOT NULL,
	[SecPersonName] [nvarchar](300) NOT NULL,
 CONSTRAINT [PK_dbTransactions] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX [IX_dbTransactions] ON [dbo].[dbTransactions] 
(
	[Date] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX [IX_dbTransactions_1] ON [dbo].[dbTransactions] 
(
	[Number] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX [IX_dbTransactions_2] ON [dbo].[dbTransactions] 
(
	[TransactionType] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
CREATE NONCLUSTERED INDEX [IX_dbTransactions_3] ON [dbo].[dbTransactions] 
(
	[PersonId] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
GO
/****** Object:  UserDefinedFunction [dbo].[ProdAvailableInStore]    Script Date: 07/18/2011 15:09:31 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
-- =============================================
-- Author:		<Author,,Name>
-- Create date: <Create Date, ,>
-- Description:	<Description, ,>
-- =============================================
CREATE FUNCTION [dbo].[ProdAvailableInStore] 
(
	-- Add the parameters for the function here
	 @prodId int
	,@storeId int
	,@toDate datetime
)
RETURNS decimal(18, 4)
AS
BEGIN
	-- Declare the return variable here
	DECLARE @Result decimal(18, 4)

	-- Add the T-SQL statements to compute the return value here
	SELECT @Result = SUM(s.[count])
	from dbSaleProp s
	inner join dbTransactionItems ti
	on ti.DetailsType = 6 and ti.detailsId = s.id
	inner join dbTransactions t
	on ti.transId = t.id
	where ti.PersonId = @prodId and ti.AccId = @storeId and t.Date < @toDate

	-- Return the result of the function
	RETURN isnull(@Result, 0)

END
GO
/****** Object:  StoredProcedure [dbo].[CalculateBoughtPrice]    Script Date: 07/18/2011 15:09:41 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE PROCEDURE [dbo].[CalculateBoughtPrice] 

AS
BEGIN
SET LOCK_TIMEOUT 100

----set isdirty fields if there is an dirty field before this field
update s 
set Profit = null
from dbSaleProp s with (nolock)
inner join dbTransactionItems ti with (nolock)
on ti.DetailsType = 6 and ti.detailsId = s.id
inner join dbTransactions t with (nolock)
on ti.transId = t.id
inner join dbTransactionItems ti2 with (nolock)
on ti2.AccId = ti.AccId and ti.PersonId = ti2.PersonId
inner join dbSaleProp s2 with (nolock)
on ti2.DetailsType = 6 and ti2.detailsId = s2.id and s2.Profit is null
inner join dbTransactions t2 with (nolock)
on ti2.transId = t2.id and (t2.Date < t.Date or (t2.Date = t.Date and ti2.detailsId <= ti.detailsId))
where ti.AccId >= 100 

--save calculated items to update later
declare @calculatedIds table(id int)
insert into @calculatedIds 
select id from dbSaleProp 
where Profit is null


declare @changedProducts table(prodId int, storeId int)
insert into @changedProducts
select distinct ti.personId, ti.accid
from dbTransactionItems ti
inner join @calculatedIds c
on ti.DetailsType = 6 and ti.detailsId = c.id

--helper tables
  declare @sumCountBefore table (id int, boughtBefore decimal(18, 4), storeId int, productId int, remaining decimal(18, 4), unitPrice decimal(18, 4), [count] decimal(18,4))--, IsDirty bit)
  declare @avgPrice table (id int, avgRelatedUnitPrice decimal(18, 4))--, IsDirty bit)
  
--calculate sumCountBefore  
  insert into @sumCountBefore 
  select ti.id, abs(Sum(s2.remaining) - s.Remaining), ti.AccId, ti.PersonId, abs(s.Remaining), s.UnitPriceAfterDiscount, s.count 
  from dbTransactionItems ti with (nolock)
  inner join @changedProducts c
  on ti.AccId = c.storeId and ti.PersonId = c.prodId and ti.DetailsType = 6
  inner join dbSaleProp s with (nolock)
  on ti.DetailsType = 6 and ti.detailsId = s.id
  inner join dbTransactions t with (nolock)
  on ti.transId = t.id
  inner join dbTransactionItems ti2 with (nolock)
  on ti2.DetailsType = 6 and ti2.AccId = ti.AccId and ti2.PersonId = ti.PersonId
  inner join dbSaleProp s2 with (nolock)
  on ti2.detailsId = s2.id and SIGN(s2.Count) = SIGN(s.Count)
  inner join dbTransactions t2 with (nolock)
  on ti2.transId = t2.id and (t2.Date < t.Date or (t2.Date = t.Date and ti2.detailsId <= ti.detailsId))
  where ti.AccId >= 100 and s.fromId = 0 and s2.fromId = 0 --and ti.PersonId = 17720
  group by ti.id, ti.AccId, ti.PersonId, s.Remaining, s.UnitPriceAfterDiscount, s.count

  select * from @sumCountBefore
  
insert into @avgPrice
  select s.id
  ,sum(ISNULL(dbo.MinDecimal(dbo.MinDecimal(b1.remaining - dbo.MaxDecimal(b.boughtBefore - b1.boughtBefore, 0), b.remaining), b.boughtBefore + b.remaining - b1.boughtBefore) * b1.unitPrice, 0))
  /sum(ISNULL(dbo.MinDecimal(dbo.MinDecimal(b1.remaining - dbo.MaxDecimal(b.boughtBefore - b1.boughtBefore, 0), b.remaining), b.boughtBefore + b.remaining - b1.boughtBefore), 0))
   --+  ISNULL(dbo.MinDecimal(b2.remaining, b.boughtBefore + b.remaining - b2.boughtBefore) * b2.unitPrice, 0))
  from dbSaleProp s
  inner join dbTransactionItems ti
  on ti.DetailsType = 6 and ti.detailsId = s.id 
  inner join @sumCountBefore b
  on b.id = ti.id
  inner join @sumCountBefore b1
  on ti.AccId = b1.StoreId and ti.PersonId = b1.productId and ((b1.boughtBefore <= b.boughtBefore and b1.boughtBefore + b1.remaining > b.boughtBefore) or (b1.boughtBefore > b.boughtBefore and b1.boughtBefore < b.boughtBefore + b.remaining))
  where s.Count < 0	and s.Profit is null and b1.count > 0 and s.fromid = 0 --and ti.PersonId = 17720
  group by s.id
  
  -- Product Sales & Return Purchase
  update s 
  set s.Profit = -(s.UnitPriceAfterDiscount - av.avgRelatedUnitPrice) * s.Count
  from dbSaleProp s 
  inner join @avgPrice av
  on s.id = av.id

  --Remainig lines
	update s
	set s.Profit = 0
	from dbSaleProp  s
	inner join 
	@calculatedIds c
	on s.id = c.id and Profit is null

	--Services
	update s 
	set s.Profit = -ti.amount
	from dbSaleProp s
	inner join dbTransactionItems ti
	on ti.DetailsType = 6 and ti.detailsId = s.id
	where ti.AccId < 100
	
--update the ones with fromid  
	BEGIN TRAN UpdateTransaction

	BEGIN
		;DISABLE TRIGGER productUsedFromTrigger on dbSaleProp

		  update s
		  set s.Profit = -(s.UnitPriceAfterDiscount - s2.UnitPrice) * s.Count --select *
		  from dbSaleProp s 
		  inner join dbTransactionItems ti
		  on s.fromId = ti.id
		  inner join dbSaleProp s2
		  on s2.id = ti.detailsId
		  
		  --return from sales
		  update s
		  set s.Profit= -((s2.UnitPriceAfterDiscount - s2.Profit / s2.Count) - s.UnitPriceAfterDiscount)* s.Count
		  from dbSaleProp s 
		  inner join dbTransactionItems ti
		  on s.fromId = ti.id
		  inner join dbSaleProp s2
		  on s2.id = ti.detailsId
		  where s.Returned = 1 and s.Count > 0
		  
		;enable trigger dbo.productUsedFromTrigger  on dbo.dbSaleProp

		commit
	end
end
GO
/****** Object:  UserDefinedFunction [dbo].[AvailableFrom]    Script Date: 07/18/2011 15:09:41 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
-- =============================================
-- Author:		<Author,,Name>
-- Create date: <Create Date, ,>
-- Description:	<Description, ,>
-- =============================================
CREATE FUNCTION [dbo].[AvailableFrom] 
(
	@transactionItemId int
	,@storeId int
	,@prodId int
	,@date datetime
	,@avail decimal(18,4)
)
RETURNS decimal(18, 4)
AS
BEGIN
	-- Declare the return variable here
	DECLARE @Result decimal(18,4)
	,@t decimal(18,4)
	,@t1 decimal(18,4)
	
	--select @storeId = ti.AccId, @prodId = ti.PersonId, @date = t.[Date], @avail=s.remaining
	--from dbTransactionItems ti
	--inner join dbTransactions t
	--on ti.transId = t.id 
	--inner join dbSaleProp s
	--on ti.DetailsType = 6 and ti.detailsId = s.id
	--where ti.id = @transactionItemId and ti.AccId >= 100 and s.fromId = 0
	
	if isnull(@storeId, 0) = 0 or @avail = 0 return 0

	if (@avail > 0) --kharid
		begin

			--kharidhaye ta eanja + foroosh ta akhar
			select @t = SUM(
				case 
					when (
					    (s.Remaining > 0 and (t.Date < @date or (t.Date = @date and ti.id <= @transactionItemId)))
					    or s.Remaining < 0) then s.Remaining
					else 0
				end
			) from 
			dbTransactionItems ti
			inner join dbTransactions t
			on ti.transId = t.id and ti.AccId = @storeId and ti.PersonId = @prodId 
			inner join dbSaleProp s
			on ti.DetailsType = 6 and ti.detailsId = s.id and s.fromId = 0

			if @t > @avail return @avail else return @t
		end
	else --foroosh
		begin
			--forooshhaye ta eanja kharid ta akhar
			select @t = SUM(
				case 
					when (
					    (s.Remaining < 0 and (t.Date < @date or (t.Date = @date and ti.id <= @transactionItemId)))
					    or s.Remaining > 0) then s.Remaining
					else 0
				end
			) from 
			dbTransactionItems ti
			inner join dbTransactions t
			on ti.transId = t.id and ti.AccId = @storeId and ti.PersonId = @prodId 
			inner join dbSaleProp s
			on ti.DetailsType = 6 and ti.detailsId = s.id and s.fromId = 0

			if @t < @avail return @avail else return @t
		end

	
	RETURN 0

END
GO
/****** Object:  StoredProcedure [dbo].[CalculateAvailableFrom]    Script Date: 07/18/2011 15:09:41 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE PROCEDURE [dbo].[CalculateAvailableFrom] 
	@toDate datetime
AS
BEGIN
	-- SET NOCOUNT ON added to prevent extra result sets from
	-- interfering with SELECT statements.
  SET NOCOUNT ON;
  
  --todo: use date
  --todo: useIsdirty
  
  --reset all avalable froms to 0
  update dbSaleProp set AvailableFromManualCalc = 0  --set based on isdirty
  
  declare @ProdStoreAvail table (ProdId int, StoreId int, Avail decimal(18, 4))--, IsDirty bit)

  insert into @ProdStoreAvail 
  SELECT ti.PersonId AS prodId, ti.AccId AS storeId, SUM(s.Remaining) AS avail --, (SUM(s.IsDirty) > 0) IsDirty
  FROM   dbTransactionItems ti
  inner join dbSaleProp s
  on ti.DetailsType = 6 and ti.detailsId = s.id and ti.AccId >= 100
  inner join dbTransactions t
  on ti.transId = t.id
  group by ti.PersonId, ti.AccId
  
	--kharidha va forooshha
  update s
  set s.AvailableFromManualCalc = dbo.AvailableFrom(ti.id, ti.AccId, ti.PersonId, t.date, s.Remaining)
  FROM dbSaleProp s
  inner join dbTransactionItems ti 
  on ti.DetailsType = 6 and ti.detailsId = s.id
  inner join @ProdStoreAvail av
  on ti.AccId = av.storeId and ti.PersonId = av.prodId 
  inner join dbTransactions t
  on ti.transId = t.id
  where (([count] > 0 and av.avail > 0) or ([count] < 0 and av.avail < 0)) and ti.AccId >= 100 and s.fromId = 0 -- and av.IsDirty = 1

  --reset all avalable froms to 0
  update dbSaleProp set AvailableFromManualCalc = 0
  where ([count]<0 and AvailableFromManualCalc > 0) or ([count]>0 and AvailableFromManualCalc < 0)
  
END
GO
/****** Object:  UserDefinedFunction [dbo].[BeforeCountSum]    Script Date: 07/18/2011 15:09:41 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
-- =============================================
-- Author:		<Author,,Name>
-- Create date: <Create Date, ,>
-- Description:	<Description, ,>
-- =============================================
CREATE FUNCTION [dbo].[BeforeCountSum] 
(
	@transactionItemId int
	,@storeId int
	,@prodId int
	,@date datetime
	,@avail decimal(18,4)
)
RETURNS decimal(18, 4)
AS
BEGIN
	-- Declare the return variable here
	DECLARE @Result decimal(18,4)
	,@t decimal(18,4)
	
	if isnull(@storeId,0)=0 return 0

	select @t = SUM(s.Remaining) from 
	dbTransactionItems ti
	inner join dbTransactions t
	on ti.transId = t.id and ti.AccId = @storeId and ti.PersonId = @prodId 
	inner join dbSaleProp s
	on ti.DetailsType = 6 and ti.detailsId = s.id and s.fromId = 0
	where SIGN(@avail) = SIGN(s.count) and (t.Date < @date or (t.Date = @date and ti.id < @transactionItemId))

	return @t
	
	RETURN 0

END
GO
/****** Object:  UserDefinedFunction [dbo].[FirstAddress]    Script Date: 07/18/2011 15:09:41 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
Create FUNCTION [dbo].[FirstAddress] 
( 
    @id int 
) 
RETURNS VARCHAR(8000) 
AS 
BEGIN 
    DECLARE @r VARCHAR(8000) 
    SELECT @r = ISNULL(contactvalue, '') 
        FROM dbo.dbContacts
        WHERE personid = @id and (type = 71 or type = 72)
    RETURN @r 
END
GO
/****** Object:  UserDefinedFunction [dbo].[FaxNos]    Script Date: 07/18/2011 15:09:41 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE FUNCTION [dbo].[FaxNos] 
( 
    @id int 
) 
RETURNS VARCHAR(8000) 
AS 
BEGIN 
    DECLARE @r VARCHAR(8000) 
    SELECT @r = ISNULL(@r+',', '') 
        + contactvalue  
        FROM dbo.dbContacts
        WHERE personid = @id and (type = 21 or type = 22)
    RETURN @r 
END
GO
/****** Object:  Table [dbo].[dbPreTransactions]    Script Date: 07/18/2011 15:09:41 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbPreTransactions](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[Date] [datetime] NOT NULL,
	[Number] [int] NOT NULL,
	[amount] [decimal](18, 4) NOT NULL,
	[TransactionType] [int] NOT NULL,
	[Comment] [nvarchar](2000) NOT NULL,
	[UserId] [int] NOT NULL,
	[PersonId] [int] NOT NULL,
	[ExternalDocNo] [nvarchar](100) NOT NULL,
	[Marketer] [int] NOT NULL,
	[TransactionSubType] [int] NOT NULL,
	[secPersonId] [int] NOT NULL,
	[PersonName] [nvarchar](300) NOT NULL,
	[SecPersonName] [nvarchar](300) NOT NULL,
 CONSTRAINT [PK_dbPreTransactions] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Table [dbo].[dbPreTransactionItems]    Script Date: 07/18/2011 15:09:41 ******/
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO
CREATE TABLE [dbo].[dbPreTransactionItems](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[transId] [int] NOT NULL,
	[AccId] [int] NOT NULL,
	[Amount] [decimal](18, 4) NOT NULL,
	[Comment] [nvarchar](250) NOT NULL,
	[detailsId] [int] NOT NULL,
	[Type] [int] NOT NULL,
	[PersonId] [int] NOT NULL,
	[DetailsType] [int] NOT NULL,
	[AutoGeneratedItem] [bit] NOT NULL,
	[externaldocNo] [nvarchar](50) NOT NULL,
	[batch] [smallint] NOT NULL,
	[DepartmentId] [int] NOT NULL,
 CONSTRAINT [PK_dbPreTransactionItems] PRIMARY KEY CLUSTERED 
(
	[id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
GO
/****** Object:  Default [DF_dbSaleProp_UsedFrom]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[dbSaleProp] ADD  CONSTRAINT [DF_dbSaleProp_UsedFrom]  DEFAULT ((0)) FOR [UsedFrom]
GO
/****** Object:  Default [DF_dbSaleProp_AvailableFromManualCalc]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[dbSaleProp] ADD  CONSTRAINT [DF_dbSaleProp_AvailableFromManualCalc]  DEFAULT ((0)) FOR [AvailableFromManualCalc]
GO
/****** Object:  Default [DF_dbSaleProp_AvgRelatedUnitPrice]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[dbSaleProp] ADD  CONSTRAINT [DF_dbSaleProp_AvgRelatedUnitPrice]  DEFAULT (NULL) FOR [Profit]
GO
/****** Object:  Default [DF__NSSystem__Custom__1352D76D]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[NSSystem] ADD  CONSTRAINT [DF__NSSystem__Custom__1352D76D]  DEFAULT ((0)) FOR [CustomVersion]
GO
/****** Object:  Default [DF_NSSystem_webVersion]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[NSSystem] ADD  CONSTRAINT [DF_NSSystem_webVersion]  DEFAULT ((0)) FOR [webVersion]
GO
/****** Object:  Default [DF_DBPerson_ownerId]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[DBPerson] ADD  CONSTRAINT [DF_DBPerson_ownerId]  DEFAULT ((0)) FOR [ownerId]
GO
/****** Object:  Default [DF_DBPerson_TaxId]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[DBPerson] ADD  CONSTRAINT [DF_DBPerson_TaxId]  DEFAULT ('') FOR [TaxId]
GO
/****** Object:  Default [DF_DBPerson_IsMarketer]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[DBPerson] ADD  CONSTRAINT [DF_DBPerson_IsMarketer]  DEFAULT ((0)) FOR [IsMarketer]
GO
/****** Object:  Default [DF_DBPerson_MarketerStartDate]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[DBPerson] ADD  CONSTRAINT [DF_DBPerson_MarketerStartDate]  DEFAULT ('1900/1/1') FOR [MarketerStartDate]
GO
/****** Object:  Default [DF_DBPerson_MarketerComment]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[DBPerson] ADD  CONSTRAINT [DF_DBPerson_MarketerComment]  DEFAULT ('') FOR [MarketerComment]
GO
/****** Object:  Default [DF_DBPerson_IsEmployee]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[DBPerson] ADD  CONSTRAINT [DF_DBPerson_IsEmployee]  DEFAULT ((0)) FOR [IsEmployee]
GO
/****** Object:  Default [DF_DBPerson_EmployeeStartDate]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[DBPerson] ADD  CONSTRAINT [DF_DBPerson_EmployeeStartDate]  DEFAULT ('1900/1/1') FOR [EmployeeStartDate]
GO
/****** Object:  Default [DF_DBPerson_EmployeeComment]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[DBPerson] ADD  CONSTRAINT [DF_DBPerson_EmployeeComment]  DEFAULT ('') FOR [EmployeeComment]
GO
/****** Object:  Default [DF_DBPerson_IsShareHolder]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[DBPerson] ADD  CONSTRAINT [DF_DBPerson_IsShareHolder]  DEFAULT ((0)) FOR [IsShareHolder]
GO
/****** Object:  Default [DF_DBPerson_ShareHolderComment]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[DBPerson] ADD  CONSTRAINT [DF_DBPerson_ShareHolderComment]  DEFAULT ('') FOR [ShareHolderComment]
GO
/****** Object:  Default [DF_DBPerson_SalaryPeriod]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[DBPerson] ADD  CONSTRAINT [DF_DBPerson_SalaryPeriod]  DEFAULT ((0)) FOR [SalaryPeriod]
GO
/****** Object:  Default [DF_DBPerson_Salary]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[DBPerson] ADD  CONSTRAINT [DF_DBPerson_Salary]  DEFAULT ((0)) FOR [Salary]
GO
/****** Object:  Default [DF__DBPerson__TempPe__37461F20]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[DBPerson] ADD  DEFAULT ((0)) FOR [TempPerson]
GO
/****** Object:  Default [DF__DBPerson__Credit__383A4359]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[DBPerson] ADD  DEFAULT ((0)) FOR [Credit]
GO
/****** Object:  Default [DF_dbPayRec_TheSamePerson]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[dbOnAccountDetails] ADD  CONSTRAINT [DF_dbPayRec_TheSamePerson]  DEFAULT ((0)) FOR [TheSamePerson]
GO
/****** Object:  Default [DF_dbPayRec_BatchNo]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[dbOnAccountDetails] ADD  CONSTRAINT [DF_dbPayRec_BatchNo]  DEFAULT ((0)) FOR [BatchNo]
GO
/****** Object:  Default [DF_dbTransactionItems_PersonId]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[dbTransactionItems] ADD  CONSTRAINT [DF_dbTransactionItems_PersonId]  DEFAULT ((0)) FOR [PersonId]
GO
/****** Object:  Default [DF_dbTransactionItems_DetailsType]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[dbTransactionItems] ADD  CONSTRAINT [DF_dbTransactionItems_DetailsType]  DEFAULT ((0)) FOR [DetailsType]
GO
/****** Object:  Default [DF_dbTransactionItems_AutoGeneratedItem]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[dbTransactionItems] ADD  CONSTRAINT [DF_dbTransactionItems_AutoGeneratedItem]  DEFAULT ((0)) FOR [AutoGeneratedItem]
GO
/****** Object:  Default [DF_dbTransactionItems_externaldocNo]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[dbTransactionItems] ADD  CONSTRAINT [DF_dbTransactionItems_externaldocNo]  DEFAULT ('') FOR [externaldocNo]
GO
/****** Object:  Default [DF_dbTransactionItems_group]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[dbTransactionItems] ADD  CONSTRAINT [DF_dbTransactionItems_group]  DEFAULT ((0)) FOR [batch]
GO
/****** Object:  Default [DF_dbTransactionItems_DepartmentId]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[dbTransactionItems] ADD  CONSTRAINT [DF_dbTransactionItems_DepartmentId]  DEFAULT ((0)) FOR [DepartmentId]
GO
/****** Object:  Default [DF_dbCheckRec_NameOnAccount]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbCheckRec] ADD  CONSTRAINT [DF_dbCheckRec_NameOnAccount]  DEFAULT ('') FOR [NameOnAccount]
GO
/****** Object:  Default [DF_dbCheckRec_returned]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbCheckRec] ADD  CONSTRAINT [DF_dbCheckRec_returned]  DEFAULT ((0)) FOR [returned]
GO
/****** Object:  Default [DF_dbCheckRec_ReturnedDate]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbCheckRec] ADD  CONSTRAINT [DF_dbCheckRec_ReturnedDate]  DEFAULT ('1900/1/1') FOR [ReturnedDate]
GO
/****** Object:  Default [DF_dbCheckRec_BankId]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbCheckRec] ADD  CONSTRAINT [DF_dbCheckRec_BankId]  DEFAULT ((0)) FOR [BankId]
GO
/****** Object:  Default [DF_dbCheckRec_InBank]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbCheckRec] ADD  CONSTRAINT [DF_dbCheckRec_InBank]  DEFAULT ((0)) FOR [InBank]
GO
/****** Object:  Default [DF_dbCheckRec_InBankDate]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbCheckRec] ADD  CONSTRAINT [DF_dbCheckRec_InBankDate]  DEFAULT ('1900/1/1') FOR [InBankDate]
GO
/****** Object:  Default [DF__dbCheckRe__FromP__32816A03]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbCheckRec] ADD  DEFAULT ((0)) FOR [FromPerson]
GO
/****** Object:  Default [DF__dbCheckRe__ToPer__33758E3C]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbCheckRec] ADD  DEFAULT ((0)) FOR [ToPerson]
GO
/****** Object:  Default [DF_dbPreSaleProp_UsedFrom]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbPreSaleProp] ADD  CONSTRAINT [DF_dbPreSaleProp_UsedFrom]  DEFAULT ((0)) FOR [UsedFrom]
GO
/****** Object:  Default [DF_dbPreSaleProp_AvailableFromManualCalc]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbPreSaleProp] ADD  CONSTRAINT [DF_dbPreSaleProp_AvailableFromManualCalc]  DEFAULT ((0)) FOR [AvailableFromManualCalc]
GO
/****** Object:  Default [DF_dbPreSaleProp_AvgRelatedUnitPrice]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbPreSaleProp] ADD  CONSTRAINT [DF_dbPreSaleProp_AvgRelatedUnitPrice]  DEFAULT (NULL) FOR [Profit]
GO
/****** Object:  Default [DF_DBPrdGroup_Comment]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[DBPrdGroup] ADD  CONSTRAINT [DF_DBPrdGroup_Comment]  DEFAULT ('') FOR [Comment]
GO
/****** Object:  Default [DF_dbAppSettings_userId]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbAppSettings] ADD  CONSTRAINT [DF_dbAppSettings_userId]  DEFAULT ((0)) FOR [userId]
GO
/****** Object:  Default [DF_dbAccount_prop1]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbAccount] ADD  CONSTRAINT [DF_dbAccount_prop1]  DEFAULT ('') FOR [prop1]
GO
/****** Object:  Default [DF_dbAccount_prop2]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbAccount] ADD  CONSTRAINT [DF_dbAccount_prop2]  DEFAULT ('') FOR [prop2]
GO
/****** Object:  Default [DF_dbAccount_prop3]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbAccount] ADD  CONSTRAINT [DF_dbAccount_prop3]  DEFAULT ('') FOR [prop3]
GO
/****** Object:  Default [DF_dbAccount_prop4]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbAccount] ADD  CONSTRAINT [DF_dbAccount_prop4]  DEFAULT ('') FOR [prop4]
GO
/****** Object:  Default [DF_dbAccount_prop5]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbAccount] ADD  CONSTRAINT [DF_dbAccount_prop5]  DEFAULT ('') FOR [prop5]
GO
/****** Object:  Default [DF_dbAccount_isDefault]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbAccount] ADD  CONSTRAINT [DF_dbAccount_isDefault]  DEFAULT ((0)) FOR [isDefault]
GO
/****** Object:  Default [DF_dbAccount_membersCodeLen]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbAccount] ADD  CONSTRAINT [DF_dbAccount_membersCodeLen]  DEFAULT ((0)) FOR [membersCodeLen]
GO
/****** Object:  Default [DF_dbAccount_BalanceType]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbAccount] ADD  CONSTRAINT [DF_dbAccount_BalanceType]  DEFAULT ((0)) FOR [BalanceType]
GO
/****** Object:  Default [DF_dbAccount_BalanceEnforcement]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbAccount] ADD  CONSTRAINT [DF_dbAccount_BalanceEnforcement]  DEFAULT ((0)) FOR [BalanceEnforcement]
GO
/****** Object:  Default [DF_dbAccount_NickName]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbAccount] ADD  CONSTRAINT [DF_dbAccount_NickName]  DEFAULT ('') FOR [NickName]
GO
/****** Object:  Default [DF_dbAccount_SerializedProps]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbAccount] ADD  CONSTRAINT [DF_dbAccount_SerializedProps]  DEFAULT ('') FOR [SerializedProps]
GO
/****** Object:  Default [DF_dbMessages_Partner]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbMessages] ADD  CONSTRAINT [DF_dbMessages_Partner]  DEFAULT ((0)) FOR [Partner]
GO
/****** Object:  Default [DF_DBGroup_ownerId]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[DBGroup] ADD  CONSTRAINT [DF_DBGroup_ownerId]  DEFAULT ((0)) FOR [ownerId]
GO
/****** Object:  Default [DF_DBGroup_Comment]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[DBGroup] ADD  CONSTRAINT [DF_DBGroup_Comment]  DEFAULT ('') FOR [Comment]
GO
/****** Object:  Default [DF_DBProduct_IsService]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[DBProduct] ADD  CONSTRAINT [DF_DBProduct_IsService]  DEFAULT ((0)) FOR [IsService]
GO
/****** Object:  Default [DF_DBProduct_Taxable]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[DBProduct] ADD  CONSTRAINT [DF_DBProduct_Taxable]  DEFAULT ((1)) FOR [Taxable]
GO
/****** Object:  Default [DF__DBProduct__minAv__2FA4FD58]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[DBProduct] ADD  DEFAULT ((0)) FOR [minAvail]
GO
/****** Object:  Default [DF__DBProduct__maxAv__30992191]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[DBProduct] ADD  DEFAULT ((0)) FOR [maxAvail]
GO
/****** Object:  Default [DF_dbProdProperty_InBuy]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbProdProperty] ADD  CONSTRAINT [DF_dbProdProperty_InBuy]  DEFAULT ((0)) FOR [InBuy]
GO
/****** Object:  Default [DF_dbProdProperty_InSell]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbProdProperty] ADD  CONSTRAINT [DF_dbProdProperty_InSell]  DEFAULT ((0)) FOR [InSell]
GO
/****** Object:  Default [DF_dbProdProperty_order]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbProdProperty] ADD  CONSTRAINT [DF_dbProdProperty_order]  DEFAULT ((0)) FOR [ShowOrder]
GO
/****** Object:  Default [DF_dbProdProperty_ProductId]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbProdProperty] ADD  CONSTRAINT [DF_dbProdProperty_ProductId]  DEFAULT ((0)) FOR [ProductId]
GO
/****** Object:  Default [DF_DBUsers_perm]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  CONSTRAINT [DF_DBUsers_perm]  DEFAULT ('') FOR [perm]
GO
/****** Object:  Default [DF_DBUsers_forwardTel]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  CONSTRAINT [DF_DBUsers_forwardTel]  DEFAULT ('') FOR [forwardTel]
GO
/****** Object:  Default [DF_DBUsers_backupUser]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  CONSTRAINT [DF_DBUsers_backupUser]  DEFAULT ((0)) FOR [backupUser]
GO
/****** Object:  Default [DF_DBUsers_primaryEmail]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  CONSTRAINT [DF_DBUsers_primaryEmail]  DEFAULT ('') FOR [primaryEmail]
GO
/****** Object:  Default [DF_DBUsers_smsPhoneNo]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  CONSTRAINT [DF_DBUsers_smsPhoneNo]  DEFAULT ('') FOR [smsPhoneNo]
GO
/****** Object:  Default [DF_DBUsers_findMeNumbers]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  CONSTRAINT [DF_DBUsers_findMeNumbers]  DEFAULT ('') FOR [findMeNumbers]
GO
/****** Object:  Default [DF_DBUsers_VoiceName]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  CONSTRAINT [DF_DBUsers_VoiceName]  DEFAULT (0x00) FOR [VoiceName]
GO
/****** Object:  Default [DF_DBUsers_VoiceMailMsg]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  CONSTRAINT [DF_DBUsers_VoiceMailMsg]  DEFAULT (0x00) FOR [VoiceMailMsg]
GO
/****** Object:  Default [DF__DBUsers__Pin__51851410]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  DEFAULT (N'') FOR [Pin]
GO
/****** Object:  Default [DF__DBUsers__Current__5A1A5A11]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  DEFAULT ((0)) FOR [CurrentState]
GO
/****** Object:  Default [DF__DBUsers__Current__5B0E7E4A]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  DEFAULT ((0)) FOR [CurrentInactiveStateId]
GO
/****** Object:  Default [DF__DBUsers__FirstNa__5C02A283]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  DEFAULT (N'') FOR [FirstNamePron]
GO
/****** Object:  Default [DF__DBUsers__LastNam__5CF6C6BC]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  DEFAULT (N'') FOR [LastNamePron]
GO
/****** Object:  Default [DF__DBUsers__NickNam__5DEAEAF5]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  DEFAULT (N'') FOR [NickNamePron]
GO
/****** Object:  Default [DF__DBUsers__FirstNa__5EDF0F2E]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  DEFAULT (N'') FOR [FirstNameDigits]
GO
/****** Object:  Default [DF__DBUsers__LastNam__5FD33367]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  DEFAULT (N'') FOR [LastNameDigits]
GO
/****** Object:  Default [DF__DBUsers__NickNam__60C757A0]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  DEFAULT (N'') FOR [NickNameDigits]
GO
/****** Object:  Default [DF__DBUsers__Extensi__61BB7BD9]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  DEFAULT (N'') FOR [Extension]
GO
/****** Object:  Default [DF__DBUsers__Ring__08D548FA]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  DEFAULT (N'ring.wav') FOR [Ring]
GO
/****** Object:  Default [DF_DBUsers_SerializedProps]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers] ADD  CONSTRAINT [DF_DBUsers_SerializedProps]  DEFAULT ('') FOR [SerializedProps]
GO
/****** Object:  Default [DF_dbCheckPay_Status]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbCheckPay] ADD  CONSTRAINT [DF_dbCheckPay_Status]  DEFAULT ((0)) FOR [Status]
GO
/****** Object:  Default [DF_dbCheckPay_Returned]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbCheckPay] ADD  CONSTRAINT [DF_dbCheckPay_Returned]  DEFAULT ((0)) FOR [Returned]
GO
/****** Object:  Default [DF_dbCheckPay_ReturnedDate]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbCheckPay] ADD  CONSTRAINT [DF_dbCheckPay_ReturnedDate]  DEFAULT ('1900/1/1') FOR [ReturnedDate]
GO
/****** Object:  Default [DF__dbCheckPa__ToPer__318D45CA]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbCheckPay] ADD  DEFAULT ((0)) FOR [ToPerson]
GO
/****** Object:  Default [DF_dbTransactions_UserId]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbTransactions] ADD  CONSTRAINT [DF_dbTransactions_UserId]  DEFAULT ((1000)) FOR [UserId]
GO
/****** Object:  Default [DF_dbTransactions_PersonId]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbTransactions] ADD  CONSTRAINT [DF_dbTransactions_PersonId]  DEFAULT ((0)) FOR [PersonId]
GO
/****** Object:  Default [DF_dbTransactions_ExternalDocNo]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbTransactions] ADD  CONSTRAINT [DF_dbTransactions_ExternalDocNo]  DEFAULT ('') FOR [ExternalDocNo]
GO
/****** Object:  Default [DF_dbTransactions_Marketer]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbTransactions] ADD  CONSTRAINT [DF_dbTransactions_Marketer]  DEFAULT ((0)) FOR [Marketer]
GO
/****** Object:  Default [DF_dbTransactions_TransactionSubType]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbTransactions] ADD  CONSTRAINT [DF_dbTransactions_TransactionSubType]  DEFAULT ((0)) FOR [TransactionSubType]
GO
/****** Object:  Default [DF__dbTransac__secPe__3469B275]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbTransactions] ADD  DEFAULT ((-1)) FOR [secPersonId]
GO
/****** Object:  Default [DF__dbTransac__Perso__392E6792]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbTransactions] ADD  DEFAULT (N'') FOR [PersonName]
GO
/****** Object:  Default [DF__dbTransac__SecPe__3A228BCB]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbTransactions] ADD  DEFAULT (N'') FOR [SecPersonName]
GO
/****** Object:  Default [DF_dbPreTransactions_UserId]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactions] ADD  CONSTRAINT [DF_dbPreTransactions_UserId]  DEFAULT ((1000)) FOR [UserId]
GO
/****** Object:  Default [DF_dbPreTransactions_PersonId]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactions] ADD  CONSTRAINT [DF_dbPreTransactions_PersonId]  DEFAULT ((0)) FOR [PersonId]
GO
/****** Object:  Default [DF_dbPreTransactions_ExternalDocNo]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactions] ADD  CONSTRAINT [DF_dbPreTransactions_ExternalDocNo]  DEFAULT ('') FOR [ExternalDocNo]
GO
/****** Object:  Default [DF_dbPreTransactions_Marketer]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactions] ADD  CONSTRAINT [DF_dbPreTransactions_Marketer]  DEFAULT ((0)) FOR [Marketer]
GO
/****** Object:  Default [DF_dbPreTransactions_TransactionSubType]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactions] ADD  CONSTRAINT [DF_dbPreTransactions_TransactionSubType]  DEFAULT ((0)) FOR [TransactionSubType]
GO
/****** Object:  Default [DF__dbPreTran__secPe__3651FAE7]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactions] ADD  DEFAULT ((-1)) FOR [secPersonId]
GO
/****** Object:  Default [DF__dbPreTran__Perso__3B16B004]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactions] ADD  DEFAULT (N'') FOR [PersonName]
GO
/****** Object:  Default [DF__dbPreTran__SecPe__3C0AD43D]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactions] ADD  DEFAULT (N'') FOR [SecPersonName]
GO
/****** Object:  Default [DF_dbPreTransactionItems_PersonId]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactionItems] ADD  CONSTRAINT [DF_dbPreTransactionItems_PersonId]  DEFAULT ((0)) FOR [PersonId]
GO
/****** Object:  Default [DF_dbPreTransactionItems_DetailsType]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactionItems] ADD  CONSTRAINT [DF_dbPreTransactionItems_DetailsType]  DEFAULT ((0)) FOR [DetailsType]
GO
/****** Object:  Default [DF_dbPreTransactionItems_AutoGeneratedItem]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactionItems] ADD  CONSTRAINT [DF_dbPreTransactionItems_AutoGeneratedItem]  DEFAULT ((0)) FOR [AutoGeneratedItem]
GO
/****** Object:  Default [DF_dbPreTransactionItems_externaldocNo]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactionItems] ADD  CONSTRAINT [DF_dbPreTransactionItems_externaldocNo]  DEFAULT ('') FOR [externaldocNo]
GO
/****** Object:  Default [DF_dbPreTransactionItems_group]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactionItems] ADD  CONSTRAINT [DF_dbPreTransactionItems_group]  DEFAULT ((0)) FOR [batch]
GO
/****** Object:  Default [DF_dbPreTransactionItems_DepartmentId]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactionItems] ADD  CONSTRAINT [DF_dbPreTransactionItems_DepartmentId]  DEFAULT ((0)) FOR [DepartmentId]
GO
/****** Object:  Check [CK_dbTransactionItems]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[dbTransactionItems]  WITH NOCHECK ADD  CONSTRAINT [CK_dbTransactionItems] CHECK  (((1)<(2)))
GO
ALTER TABLE [dbo].[dbTransactionItems] CHECK CONSTRAINT [CK_dbTransactionItems]
GO
/****** Object:  Check [CK_dbPreTransactionItems]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactionItems]  WITH NOCHECK ADD  CONSTRAINT [CK_dbPreTransactionItems] CHECK  (((1)<(2)))
GO
ALTER TABLE [dbo].[dbPreTransactionItems] CHECK CONSTRAINT [CK_dbPreTransactionItems]
GO
/****** Object:  ForeignKey [FK_dbTransactionItems_dbTransactions]    Script Date: 07/18/2011 15:09:26 ******/
ALTER TABLE [dbo].[dbTransactionItems]  WITH CHECK ADD  CONSTRAINT [FK_dbTransactionItems_dbTransactions] FOREIGN KEY([transId])
REFERENCES [dbo].[dbTransactions] ([id])
ON UPDATE CASCADE
ON DELETE CASCADE
GO
ALTER TABLE [dbo].[dbTransactionItems] CHECK CONSTRAINT [FK_dbTransactionItems_dbTransactions]
GO
/****** Object:  ForeignKey [FK_dbNotes_dbNotes]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbNotes]  WITH CHECK ADD  CONSTRAINT [FK_dbNotes_dbNotes] FOREIGN KEY([id])
REFERENCES [dbo].[dbNotes] ([id])
GO
ALTER TABLE [dbo].[dbNotes] CHECK CONSTRAINT [FK_dbNotes_dbNotes]
GO
/****** Object:  ForeignKey [FK_DBPrdGroup_DBPrdGroup]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[DBPrdGroup]  WITH CHECK ADD  CONSTRAINT [FK_DBPrdGroup_DBPrdGroup] FOREIGN KEY([Id])
REFERENCES [dbo].[DBPrdGroup] ([Id])
GO
ALTER TABLE [dbo].[DBPrdGroup] CHECK CONSTRAINT [FK_DBPrdGroup_DBPrdGroup]
GO
/****** Object:  ForeignKey [FK_dbAccount_dbAccount]    Script Date: 07/18/2011 15:09:27 ******/
ALTER TABLE [dbo].[dbAccount]  WITH CHECK ADD  CONSTRAINT [FK_dbAccount_dbAccount] FOREIGN KEY([ParentId])
REFERENCES [dbo].[dbAccount] ([id])
GO
ALTER TABLE [dbo].[dbAccount] CHECK CONSTRAINT [FK_dbAccount_dbAccount]
GO
/****** Object:  ForeignKey [FK_DBProductGroup_DBPrdGroup]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBProductGroup]  WITH CHECK ADD  CONSTRAINT [FK_DBProductGroup_DBPrdGroup] FOREIGN KEY([GroupID])
REFERENCES [dbo].[DBPrdGroup] ([Id])
ON UPDATE CASCADE
ON DELETE CASCADE
GO
ALTER TABLE [dbo].[DBProductGroup] CHECK CONSTRAINT [FK_DBProductGroup_DBPrdGroup]
GO
/****** Object:  ForeignKey [FK_DBProductGroup_DBProduct]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBProductGroup]  WITH CHECK ADD  CONSTRAINT [FK_DBProductGroup_DBProduct] FOREIGN KEY([ProductID])
REFERENCES [dbo].[DBProduct] ([id])
ON UPDATE CASCADE
ON DELETE CASCADE
GO
ALTER TABLE [dbo].[DBProductGroup] CHECK CONSTRAINT [FK_DBProductGroup_DBProduct]
GO
/****** Object:  ForeignKey [FK_DBUsers_DBPerson]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBUsers]  WITH NOCHECK ADD  CONSTRAINT [FK_DBUsers_DBPerson] FOREIGN KEY([PersonId])
REFERENCES [dbo].[DBPerson] ([id])
ON UPDATE CASCADE
ON DELETE CASCADE
GO
ALTER TABLE [dbo].[DBUsers] CHECK CONSTRAINT [FK_DBUsers_DBPerson]
GO
/****** Object:  ForeignKey [FK_dbContacts_DBPerson]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbContacts]  WITH CHECK ADD  CONSTRAINT [FK_dbContacts_DBPerson] FOREIGN KEY([personId])
REFERENCES [dbo].[DBPerson] ([id])
ON UPDATE CASCADE
ON DELETE CASCADE
GO
ALTER TABLE [dbo].[dbContacts] CHECK CONSTRAINT [FK_dbContacts_DBPerson]
GO
/****** Object:  ForeignKey [FK_DBPersonGroup_DBGroup]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBPersonGroup]  WITH CHECK ADD  CONSTRAINT [FK_DBPersonGroup_DBGroup] FOREIGN KEY([GroupID])
REFERENCES [dbo].[DBGroup] ([Id])
ON UPDATE CASCADE
ON DELETE CASCADE
GO
ALTER TABLE [dbo].[DBPersonGroup] CHECK CONSTRAINT [FK_DBPersonGroup_DBGroup]
GO
/****** Object:  ForeignKey [FK_DBPersonGroup_DBPerson]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[DBPersonGroup]  WITH NOCHECK ADD  CONSTRAINT [FK_DBPersonGroup_DBPerson] FOREIGN KEY([PersonID])
REFERENCES [dbo].[DBPerson] ([id])
ON UPDATE CASCADE
ON DELETE CASCADE
GO
ALTER TABLE [dbo].[DBPersonGroup] CHECK CONSTRAINT [FK_DBPersonGroup_DBPerson]
GO
/****** Object:  ForeignKey [FK_dbCheckBook_dbAccount]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbCheckBook]  WITH CHECK ADD  CONSTRAINT [FK_dbCheckBook_dbAccount] FOREIGN KEY([BankId])
REFERENCES [dbo].[dbAccount] ([id])
GO
ALTER TABLE [dbo].[dbCheckBook] CHECK CONSTRAINT [FK_dbCheckBook_dbAccount]
GO
/****** Object:  ForeignKey [FK_dbChecksPay_dbCheckBook]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbCheckPay]  WITH CHECK ADD  CONSTRAINT [FK_dbChecksPay_dbCheckBook] FOREIGN KEY([CheckbookId])
REFERENCES [dbo].[dbCheckBook] ([id])
ON DELETE CASCADE
GO
ALTER TABLE [dbo].[dbCheckPay] CHECK CONSTRAINT [FK_dbChecksPay_dbCheckBook]
GO
/****** Object:  ForeignKey [FK_dbMessageUser_dbMessages]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbMessageUser]  WITH CHECK ADD  CONSTRAINT [FK_dbMessageUser_dbMessages] FOREIGN KEY([messageId])
REFERENCES [dbo].[dbMessages] ([id])
ON UPDATE CASCADE
ON DELETE CASCADE
GO
ALTER TABLE [dbo].[dbMessageUser] CHECK CONSTRAINT [FK_dbMessageUser_dbMessages]
GO
/****** Object:  ForeignKey [FK_dbMessageUser_DBUsers]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbMessageUser]  WITH CHECK ADD  CONSTRAINT [FK_dbMessageUser_DBUsers] FOREIGN KEY([userId])
REFERENCES [dbo].[DBUsers] ([PersonId])
ON UPDATE CASCADE
ON DELETE CASCADE
GO
ALTER TABLE [dbo].[dbMessageUser] CHECK CONSTRAINT [FK_dbMessageUser_DBUsers]
GO
/****** Object:  ForeignKey [FK_dbTransactions_DBUsers]    Script Date: 07/18/2011 15:09:31 ******/
ALTER TABLE [dbo].[dbTransactions]  WITH CHECK ADD  CONSTRAINT [FK_dbTransactions_DBUsers] FOREIGN KEY([UserId])
REFERENCES [dbo].[DBUsers] ([PersonId])
GO
ALTER TABLE [dbo].[dbTransactions] CHECK CONSTRAINT [FK_dbTransactions_DBUsers]
GO
/****** Object:  ForeignKey [FK_dbPreTransactions_DBUsers]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactions]  WITH CHECK ADD  CONSTRAINT [FK_dbPreTransactions_DBUsers] FOREIGN KEY([UserId])
REFERENCES [dbo].[DBUsers] ([PersonId])
GO
ALTER TABLE [dbo].[dbPreTransactions] CHECK CONSTRAINT [FK_dbPreTransactions_DBUsers]
GO
/****** Object:  ForeignKey [FK_dbPreTransactionItems_dbPreTransactions]    Script Date: 07/18/2011 15:09:41 ******/
ALTER TABLE [dbo].[dbPreTransactionItems]  WITH CHECK ADD  CONSTRAINT [FK_dbPreTransactionItems_dbPreTransactions] FOREIGN KEY([transId])
REFERENCES [dbo].[dbPreTransactions] ([id])
ON UPDATE CASCADE
ON DELETE CASCADE
GO
ALTER TABLE [dbo].[dbPreTransactionItems] CHECK CONSTRAINT [FK_dbPreTransactionItems_dbPreTransactions]
GO


";
			// The identity seeds match Populate. DBPerson starts at 1000, and the administrator
			// row is inserted explicitly with id 1000. dbAccount starts at 6010, which keeps
			// generated ids clear of the fixed account ids. dbTransactions.UserId defaults to 1000
			// and has a foreign key to DBUsers.PersonId, so a transaction inserted without a
			// UserId needs the user row that Populate adds. The PhoneNos, MobileNos and FaxNos
			// functions join one person's matching contacts with commas, so "111" and "222" become
			// "111,222". Under the case-insensitive collation, IX_Username treats "Admin" and
			// "admin" as the same user name.
			AlbeDex.NSCDBUpdate.RunMultipleCommands(connString, sqlStr.Replace("{0}", dbName).Replace("{1}", appPathandFile));

		}
        #endregion createDB

		/// <summary>
		/// Fills a newly created database with the default accounts, administrator, company row and messages
		/// </summary>
		public static void Populate(string connString, string friendlyName)
		{
			// the five prop columns of dbAccount are nchar(200) and get 200 blanks each
			string pad = new string(' ', 200);

			// IDENTITY_INSERT lets the fixed ids be written directly. SQL Server allows it on only
			// one table per session at a time, so it is switched off for dbAccount before DBPerson
			// and again before dbMessages. The root accounts -1, -2 and -3 have themselves as
			// ParentId, which satisfies FK_dbAccount_dbAccount. Every child row is inserted after
			// its parent: 57 after 46, 59 after 91, 86 and 87 after 88, 89 after 90. In these rows
			// a child's NumberPre copies its parent's number, which keeps the (NumberPre, number)
			// and (NumberPre, Name) unique constraints distinct. DBPerson 1000 is inserted before
			// DBUsers 1000, as FK_DBUsers_DBPerson requires.
			string sqlStr = @"
SET IDENTITY_INSERT [dbAccount] ON;
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(-3,N'سرمایه',N'',0,0,-3,N'',0,N'-3',3000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',0,4,0,0,N'سرمایه',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(-2,N'بدهی',N'',0,0,-2,N'',0,N'-2',2000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',0,4,0,0,N'بدهی',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(-1,N'دارایی',N'',0,0,-1,N'',0,N'-1',1000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',0,4,0,0,N'دارایی',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(34,N'نقدی',N'0001',0,0,-1,N'',1,N'',1000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',0,4,2,0,N'نقدی',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(35,N'بانک - جاری',N'0002',0,0,-1,N'',2,N'',1000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,4,2,0,N'بانک - جاری',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(38,N'بانک - پس انداز',N'0003',0,0,-1,N'',2,N'',1000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',0,4,2,0,N'بانک - پس انداز',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(39,N'مواد مصرفی',N'0004',0,0,-1,N'',3,N'',1000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,4,2,0,N'مواد مصرفی',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(40,N'داراییهای ثابت',N'0005',0,0,-1,N'',4,N'',1000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,4,2,0,N'داراییهای ثابت',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(41,N'ملک (زمین)',N'0006',0,0,-1,N'',4,N'',1000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',0,4,2,0,N'ملک (زمین)',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(43,N'اشخاص',N'0007',0,0,-1,N'',5,N'',1000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,4,2,0,N'اشخاص',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(44,N'اسناد دریافتنی',N'0008',0,0,-1,N'',8,N'',1000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,4,2,0,N'اسناد دریافتنی',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(45,N'بدهیهای معوقه',N'0009',0,0,-1,N'',13,N'',1000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,4,2,0,N'بدهیهای معوقه',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(46,N'اسناد پرداختنی',N'0010',0,0,-2,N'',9,N'',2000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,4,2,0,N'اسناد پرداختنی',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(50,N'برداشتها',N'0014',0,0,-3,N'',11,N'',3000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,4,2,0,N'برداشتها',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(57,N'چکهای پرداختی',N'0001',9,0,46,N'',9,N'0010',2000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,0,1,0,N'چکهای پرداختی',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(58,N'چکهای دریافتی',N'0001',8,0,44,N'',8,N'0008',1000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,0,1,0,N'چکهای دریافتی',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(60,N'برداشت',N'0001',14,0,50,N'',11,N'0014',3000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,0,0,0,N'برداشت',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(66,N'تخفیفها',N'0127',0,0,-3,N'',14,N'',3000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,4,2,0,N'تخفیفها',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(88,N'مالیات ارزش افزوده',N'0136',0,0,-2,N'',0,N'',2000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,4,2,0,N'مالیات ارزش افزوده',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(90,N'حقوق و دستمزد ها',N'0134',0,0,-3,N'',12,N'',3000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,4,2,0,N'حقوق و دستمزد',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(91,N'سرمایه ها',N'0128',0,0,-3,N'',10,N'',3000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,4,2,0,N'سرمایه ها',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(92,N'درآمدها و هزینه ها',N'0129',0,0,-3,N'',7,N'',3000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',0,4,2,0,N'درآمدها و هزینه ها',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(93,N'تخفیفهای عمومی',N'0001',10,0,66,N'',14,N'0127',3000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,0,2,0,N'تخفیف های فروش',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(94,N'موجودی کالا',N'0130',0,0,-1,N'',15,N'',1000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',0,4,2,0,N'موجودی کالا',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(95,N'خدمات',N'0131',0,0,-3,N'',16,N'',3000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,4,2,0,N'خدمات',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(96,N'سود فروش کالا',N'0132',0,0,-3,N'',17,N'',3000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,4,2,0,N'سود فروش کالا',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(59,N'سرمایه',N'0001',15,0,91,N'',10,N'0128',3000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,0,1,0,N'سرمایه',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(86,N'مالیات بر ارزش افزوده فروش',N'0002',19,0,88,N'',0,N'0136',2000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',0,0,2,0,N'مالیات بر ارزش افزوده فروش',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(87,N'مالیات بر ارزش افزوده خرید',N'0001',18,0,88,N'',0,N'0136',2000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',0,0,2,0,N'مالیات بر ارزش افزوده خرید',N'')
INSERT INTO [dbAccount] ([id], [Name] ,[number] ,[DataType] ,[TypeId] ,[ParentId] ,[Comment] ,[AccAccountType],[NumberPre] ,[accBalanceSheetType] ,[prop1] ,[prop2] ,[prop3] ,[prop4] ,[prop5] ,[isDefault] ,[membersCodeLen] ,[BalanceType] ,[BalanceEnforcement] ,[NickName] ,[SerializedProps]) VALUES(89,N'حقوق و دستمزد',N'0001',13,0,90,N'',12,N'0134',3000,N'{2}',N'{2}',N'{2}',N'{2}',N'{2}',1,0,1,0,N'حقوق و دستمزد',N'')
SET IDENTITY_INSERT [dbAccount] Off;

GO
SET IDENTITY_INSERT [DBPerson] On;
INSERT INTO [DBPerson]([id], [firstName],[lastName],[middleName],[company],[jobTitle],[comment],[picture],[title],[nickName],[ownerId],[TaxId],[IsMarketer],[MarketerStartDate],[MarketerComment],[IsEmployee],[EmployeeStartDate],[EmployeeComment],[IsShareHolder],[ShareHolderComment],[SalaryPeriod],[Salary],[TempPerson],[Credit])
VALUES (1000, N'سرپرست' ,N'سرپرست','','','','','','',N'سرپرست',0,'',0,'1900-01-01','',0,'1900-01-01','',0,'',0,0,0,0)

SET IDENTITY_INSERT [DBPerson] Off;
GO
INSERT INTO [DBUsers]([PersonId],[Username],[Password],[perm],[forwardTel],[backupUser],[primaryEmail],[smsPhoneNo],[findMeNumbers],[VoiceName],[VoiceMailMsg],[Pin],[CurrentState],[CurrentInactiveStateId],[FirstNamePron],[LastNamePron],[NickNamePron],[FirstNameDigits],[LastNameDigits],[NickNameDigits],[Extension],[Ring],[SerializedProps])
VALUES (1000,N'سرپرست','(',N'126##','',0,'','','',0x00,0x00,'',0,0,N'سرپرست',N'سرپرست',N'سرپرست','','','','','','')
GO

INSERT INTO [NSSystem]([Version],[CustomVersion],[webVersion])
VALUES (14, 1, 1)
GO
INSERT INTO [dbCompany] ([personId],[companyName],[connectionString]) VALUES (0, N'{0}', N'{1}')
GO
SET IDENTITY_INSERT [dbMessages] On;
INSERT INTO [dbMessages] (id, [filename],[repeatIntervalDays],[canDismiss],[importance],[minVersionRequired],[title],[typeId],[startDate],[endDate],[showTillDismissed],[showAutomatically],[detailId],[Partner]) VALUES (5, '0001', 0,	1,	0,	0,	N'نرم افزار خود را به آخرین ورژن ارتقا دهید!',	1,	'2000-01-01 00:00:00.000',	'2200-01-01 00:00:00.000',	1,	0,	0,	0)
INSERT INTO [dbMessages] (id, [filename],[repeatIntervalDays],[canDismiss],[importance],[minVersionRequired],[title],[typeId],[startDate],[endDate],[showTillDismissed],[showAutomatically],[detailId],[Partner]) VALUES (8,	'0002',	0	,1	,0,	0	,N'بسته ارسال فاکتورها و گزارشها به صورت ایمیل',	2,	'2000-01-01 00:00:00.000',	'2011-03-04 22:36:29.223',	0,	0,	32768,	0)
INSERT INTO [dbMessages] (id, [filename],[repeatIntervalDays],[canDismiss],[importance],[minVersionRequired],[title],[typeId],[startDate],[endDate],[showTillDismissed],[showAutomatically],[detailId],[Partner]) VALUES (10,	'0003',	0,	1,	0,	0,	N'بسته ارسال فاکتورها و گزارشها به صورت فاکس',	2,	'2000-01-01 00:00:00.000',	'2011-03-04 22:36:29.253',	0,	0,	131072,	0)
INSERT INTO [dbMessages] (id, [filename],[repeatIntervalDays],[canDismiss],[importance],[minVersionRequired],[title],[typeId],[startDate],[endDate],[showTillDismissed],[showAutomatically],[detailId],[Partner]) VALUES (11,	'0004',	0,	1,	0,	0,	N'بسته ضبط فاکتورها و گزارشها به صورت فایل',	2,	'2000-01-01 00:00:00.000',	'2011-03-04 22:36:29.260',	0	,0,	65536,	0)
SET IDENTITY_INSERT [dbMessages] Off;
GO

";
			// The pad goes into {2} first; it has exactly 200 blanks, which fills each nchar(200)
			// prop column in the dbAccount rows. friendlyName and connString are quote-escaped
			// because they land inside N'...' in the dbCompany insert. For a friendlyName of
			// "Ali's Shop", the stored company name is "Ali's Shop". Because {0} is replaced
			// before {1}, any literal "{1}" text inside friendlyName would also be replaced by the
			// connection string.
			sqlStr = sqlStr.Replace("{2}", pad).Replace("{0}", EscapeSqlLiteral(friendlyName)).Replace("{1}", EscapeSqlLiteral(connString));

			// Runs on the connection to the new database, the same one CreateDBandPopulate passes
			// in. The tables, identity columns and foreign keys therefore have to exist before
			// this call. The inserts are not wrapped in a transaction in this text, so if a later
			// batch fails, rows from the earlier batches stay in place, and calling Populate again
			// would then hit primary-key conflicts on the fixed ids.
			AlbeDex.NSCDBUpdate.RunMultipleCommands(connString, sqlStr);
		}
    }
}
