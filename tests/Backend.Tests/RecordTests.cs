/*
 * Tests three record base classes against tables created in fresh company databases: UserRecord on
 * NSCDBClassInherited, Charge on NSCDBClass2 with a serialized field, and NSCDBClass2Inherited
 * used directly. Each test creates its table and points the class at it, through
 * Settings.ConnectionString or Initialize. It then saves, loads by condition or id, walks rows
 * with Load and LoadNext, updates, deletes, and checks blobs through AssertBlobsComeBackAsSaved.
 * The Charge test also covers the new, edit and delete handlers, cancelling in BeforeSave, and
 * transactions, whose SqlTransaction is read by reflection so it can be rolled back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AlbeDex;
using AlbeDex.Templates;
using Xunit;

namespace Backend.Tests
{
    /// <summary>A record class made on the Templates pattern, as a caller copies it.</summary>
    public class UserRecord : NSCDBClassInherited
    {
        /// <summary>
        /// The public fields match the columns of dbuserstest2 by name. personid is the identity
        /// key that Save fills in and Delete uses.
        /// </summary>
        public int personid;
        public string name;
        public DateTime born;
        public decimal balance;
        public string notes;

        public bool Delete()
        {
            return CommonDelete(personid);
        }
    }

    /// <summary>A NSCDBClass2 record with a serialized property.</summary>
    [NSSerializedField]
    public class Charge : NSCDBClass2
    {
        /// <summary>
        /// The fields match dbCharges columns except note. note has no column of its own, and the
        /// test shows it surviving a save and load alongside the serializedProps column.
        /// </summary>
        public int id;
        public string title;
        public decimal amount;
        public bool paid;
        [NSSerializedField]
        public string note;

        public static void Initialize(string connectionString)
        {
            // Binds the type to its table and key column. It must run before Save or Load, and is
            // run again here to switch to another connection string.
            Initialize(typeof(Charge), connectionString, "dbCharges", "id");
        }

        public override void MakeEmpty()
        {
            id = 0; title = ""; amount = 0; paid = false; note = "";
        }
    }

    public class RecordTests
    {
        public RecordTests()
        {
            NSCCommon.DontShowErrors = true;
        }

        [Fact]
        public void L13_TemplateRecordInsertsLoadsUpdatesDeletesAndKeepsABlob()
        {
            string cs = Server.ConnectionString(Server.NewCompany("Records"));
            NSCCommon.RunSqlNonQuery(cs, "CREATE TABLE dbuserstest2 (personid int IDENTITY(1,1) NOT NULL PRIMARY KEY, name nvarchar(50) NOT NULL, born datetime NULL, balance decimal(18, 2) NULL, Notes ntext NULL, picture image NULL)");
            // UserRecord takes its connection from Settings.ConnectionString, which is set here to
            // the new database.
            Settings.ConnectionString = cs;

            // Saved under the program's Farsi culture, whose decimal separator is "/".
            UserRecord u = new UserRecord { name = "Sara", born = new DateTime(1990, 5, 6), balance = 12.5m, notes = "long text" };
            // The culture is restored in finally. balance must still be 12.5 after the save.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fa-IR");
            try { Assert.True(u.Save()); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            Assert.True(u.personid > 0);
            Assert.Equal(12.5m, u.balance);

            UserRecord loaded = new UserRecord();
            // Lower-case sara matches the stored Sara only under a case-insensitive collation.
            Assert.True(loaded.Load("where name = N'sara'", false));
            Assert.Equal(u.personid, loaded.personid);
            Assert.Equal(new DateTime(1990, 5, 6), loaded.born);

            // Many rows, one of them with NULLs, and a text column read while they are walked.
            NSCCommon.RunSqlNonQuery(cs, "INSERT INTO dbuserstest2 (name) VALUES (N'Reza')");
            List<string> rows = new List<string>();
            UserRecord many = new UserRecord();
            // Load with true keeps the rows open for LoadNext, which returns false after the last
            // row. LoadText reads notes for the current row and gives an empty string for the row
            // inserted without notes.
            for (bool more = many.Load("order by personid", true); more; more = many.LoadNext())
                rows.Add(many.name + ": " + many.LoadText("notes"));
            Assert.Equal(new[] { "Sara: long text", "Reza: " }, rows);

            loaded.name = "Sara B";
            Assert.True(loaded.Save());
            // LoadText reads the name from the database, which confirms the update rather than
            // just the field.
            Assert.Equal("Sara B", loaded.LoadText("name"));
            // Still two rows: saving a loaded record updates it and inserts nothing.
            Assert.Equal(2, NSCCommon.RunSqlScalar(cs, "select count(*) from dbuserstest2"));

            AssertBlobsComeBackAsSaved(loaded.SaveToBlob, loaded.LoadFromBlob);

            Assert.True(loaded.Delete());
            Assert.False(new UserRecord().Load("where personid = " + u.personid, false));
        }

        [Fact]
        public void L14_RecordLoadsSavesDeletesWithEventsTransactionsAndSerializedFields()
        {
            string cs = Server.ConnectionString(Server.NewCompany("Charges"));
            NSCCommon.RunSqlNonQuery(cs, "CREATE TABLE dbCharges (id int IDENTITY(1,1) PRIMARY KEY, title nvarchar(50), amount decimal(18,2), paid bit, picture image, serializedProps nvarchar(max))");
            List<string> events = new List<string>();
            // Handlers are registered per type and receive the record id. Registering before
            // Initialize lets the events be collected in order.
            NSCDBClass2.SetHandlers(typeof(Charge), id => events.Add("new " + id), id => events.Add("edit " + id), id => events.Add("delete " + id));
            Charge.Initialize(cs);

            foreach (string title in new[] { "rent", "water", "rent" })
                Assert.True(new Charge { title = title, amount = 12.5m, note = "note of " + title }.Save());
            // The identity column gives ids 1, 2 and 3 in save order, with one new event for each.
            Assert.Equal(new[] { "new 1", "new 2", "new 3" }, events);

            Charge c = new Charge();
            // water with an amount over 10 matches only id 2.
            Assert.True(c.Load("where title = @t and amount > @a", new[] { new SqlParameter("@t", "water"), new SqlParameter("@a", 10m) }));
            Assert.Equal(2, c.id);
            Assert.Equal(12.5m, c.amount);
            Assert.Equal("note of water", c.note);
            c.paid = true;
            c.note = "changed";
            Assert.True(c.Save());
            Assert.True(new Charge().Load(2) && c.paid);
            Charge again = new Charge();
            // A separate record loaded from the database shows that the changed note was saved.
            again.Load(2);
            Assert.Equal("changed", again.note);
            AssertBlobsComeBackAsSaved(again.SaveToBlob, again.LoadFromBlob);

            List<string> titles = new List<string>();
            Charge many = new Charge();
            // Reading each row's blob inside the loop must not stop LoadNext from moving on to the
            // next row.
            for (bool more = many.Load("order by title", null, true); more; more = many.LoadNext())
            {
                titles.Add(many.title);
                many.LoadFromBlob("picture", new MemoryStream());
            }
            Assert.Equal(new[] { "rent", "rent", "water" }, titles);

            Charge refused = new Charge { title = "refused" };
            refused.BeforeSave += (s, e) => ((NSBeforeModifyEventArgs)e).Cancel = true;
            Assert.False(refused.Save());

            Charge inTransaction = new Charge { title = "undone" };
            // After InitTransaction, this record's Save, Load and Delete run inside that
            // transaction, while another record's Load(1) still works meanwhile.
            Assert.True(inTransaction.InitTransaction(IsolationLevel.ReadCommitted, null));
            Assert.True(inTransaction.Save());
            Assert.True(inTransaction.Load(inTransaction.id) && inTransaction.Load(inTransaction.id));
            Assert.True(new Charge().Load(1) && inTransaction.Delete());
            // Rolling back undoes both the insert and the delete of the undone row, so the count
            // is back to 3.
            GetTransaction(inTransaction).Rollback();
            Assert.Equal(3, NSCCommon.RunSqlScalar(cs, "select count(*) from dbCharges"));

            // Deleting by id through the static method and through a loaded record both raise
            // delete events, in call order.
            Assert.True(NSCDBClass2.Delete(3, typeof(Charge)));
            Assert.True(again.Delete());
            Assert.Equal(new[] { "delete 3", "delete 2" }, events.Skip(events.Count - 2));
            Assert.Equal(1, NSCCommon.RunSqlScalar(cs, "select count(*) from dbCharges"));

            // A row inserted with paid left NULL loads with paid false.
            NSCCommon.RunSqlNonQuery(cs, "insert into dbCharges (title) values (N'unpaid')");
            Charge unpaid = new Charge();
            Assert.True(unpaid.Load("where title = N'unpaid'", null));
            Assert.False(unpaid.paid);

            // A GetDataReader that fails (its command is given the transaction of another connection) gives
            // its connection back: with a pool of two, one held by the transaction, loading still works.
            Charge.Initialize(cs + "Max Pool Size=2;Connect Timeout=2;");
            Charge held = new Charge();
            Assert.True(held.InitTransaction(IsolationLevel.ReadCommitted, null));
            // Retries are turned off, so a failed open fails at once. -1 is put back in finally.
            NSCCommon.OpenConnectionDefaultRetryTimes = 0;
            try
            {
                // The reader fails and returns null, and the Load after it needs that failed
                // call's connection back in the pool.
                Assert.Null(held.GetDataReader("select {0} from {1}", null));
                Assert.True(new Charge().Load(1));
            }
            finally
            {
                NSCCommon.OpenConnectionDefaultRetryTimes = -1;
                GetTransaction(held).Rollback();
            }
        }

        [Fact]
        public void L18_SecondRecordTemplateSavesLoadsAndDeletesOnceInitialized()
        {
            string cs = Server.ConnectionString(Server.NewCompany("Template"));
            NSCCommon.RunSqlNonQuery(cs, "CREATE TABLE dbTemplate (id int IDENTITY(1,1) PRIMARY KEY, picture image)");
            NSCDBClass2Inherited.Initialize(cs, "dbTemplate", "id");
            // Initialize sets the static TableName that the instance and static methods then use.
            Assert.Equal("dbTemplate", NSCDBClass2Inherited.TableName);
            Assert.True(new NSCDBClass2Inherited().Save());
            Assert.True(new NSCDBClass2Inherited().Load(1));
            Assert.True(NSCDBClass2Inherited.Delete(1));
            Assert.Equal(0, NSCCommon.RunSqlScalar(cs, "select count(*) from dbTemplate"));
        }

        /// <summary>Blobs of 127 bytes (stored with the 0x0 seed as 128) and 500 bytes come back as saved.</summary>
        static void AssertBlobsComeBackAsSaved(Func<string, Stream, int> save, Func<string, Stream, int> load)
        {
            // Errors is cleared before each length, so the assertion message lists only that
            // round's errors.
            foreach (int length in new[] { 127, 500 })
            {
                // Bytes 0, 1, 2 and so on, wrapping after 255, give each position a known value,
                // so a shift or a cut shows in the comparison.
                byte[] picture = Enumerable.Range(0, length).Select(i => (byte)i).ToArray();
                NSCCommon.Errors.Clear();
                save("picture", new MemoryStream(picture));
                MemoryStream read = new MemoryStream();
                load("picture", read);
                Assert.True(NSCCommon.Errors.Count == 0, string.Join("\n", NSCCommon.Errors));
                Assert.Equal(picture, read.ToArray());
            }
        }

        static SqlTransaction GetTransaction(NSCDBClass2 record)
        {
            // Reads NSCDBClass2's private Transaction field by reflection, so a test can roll back
            // what InitTransaction started.
            return (SqlTransaction)typeof(NSCDBClass2).GetField("Transaction", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(record);
        }
    }
}
