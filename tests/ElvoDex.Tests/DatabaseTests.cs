/*
 * Exercises the SQLite wrapper against a new encrypted database file in each test. NewDb creates
 * the file and the items table. Each test then writes rows through InsertSingle, InsertMultiple or
 * UpdateSingle and reads them back through either the list-returning or the DataSet-returning
 * Query. One test checks that rows are written and that the file is unreadable without the
 * password; the other checks that failing statements throw and leave the earlier row as it was.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Text;
using Xunit;
using Zalmetix.DB.SQLite;

namespace ElvoDex.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Column names shared by the inserts; entry i here pairs by position with entry i in Types
        /// and in each row of values.
        /// </summary>
        private static readonly List<string> Columns = new List<string> { "name", "amount" };
        private static readonly List<DbType> Types = new List<DbType> { DbType.String, DbType.Int32 };

        /// <summary>
        /// Each call makes a file with a GUID name in the temp folder, so tests never share rows;
        /// the UNIQUE constraint on name is what the failure test triggers.
        /// </summary>
        private static ZalmetixDbSqLite NewDb(out string path)
        {
            path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            var db = new ZalmetixDbSqLite(path, "secret", true);
            db.QueryNoResult("CREATE TABLE items (uid INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT UNIQUE, amount INTEGER)");
            return db;
        }

        [Fact]
        public void InsertUpdateAndQueryOnAnEncryptedDatabase()
        {
            var db = NewDb(out string path);
            db.InsertSingle("items", Columns, Types, new List<object> { "coffee", 250 });
            db.InsertMultiple("items", Columns, Types, 2, new List<object[]> { new object[] { "tea", 200 }, new object[] { "soup", 450 } });
            db.UpdateSingle("items", new List<string> { "amount" }, new List<DbType> { DbType.Int32 }, new List<object> { 300 }, "name='coffee'");

            // The argument fills {0}; with coffee raised to 300, tea at 200 and soup at 450, only
            // coffee and soup pass, in name order.
            List<object[]> rows = db.Query("SELECT name, amount FROM items WHERE amount >= {0} ORDER BY name", 300);
            Assert.Equal(2, rows.Count);
            Assert.Equal("coffee", rows[0][0]);
            // SQLite INTEGER values come back as long, so the expected value must be 300L; an int
            // 300 would not be equal.
            Assert.Equal(300L, rows[0][1]);
            Assert.Equal("soup", rows[1][0]);

            // The text '{none}' matches no row, so all three rows are expected, read from the
            // result table looked up below as Items.
            DataSet ds = db.Query("SELECT name FROM items WHERE name <> '{none}'", "items", new Dictionary<string, string> { { "Table", "Items" } });
            Assert.Equal(3, ds.Tables["Items"].Rows.Count);

            // the file is encrypted, and the password opens it again
            Assert.DoesNotContain("SQLite format 3", Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 16));
            // A second instance opened with only the path and the password must read the same
            // three rows.
            Assert.Equal(3, new ZalmetixDbSqLite(path, "secret").Query("SELECT * FROM items").Count);
        }

        [Fact]
        public void FailingStatementsThrowAfterRollingBack()
        {
            var db = NewDb(out _);
            db.InsertSingle("items", Columns, Types, new List<object> { "tea", 200 });

            // A second 'tea' breaks the UNIQUE constraint on name.
            Assert.ThrowsAny<Exception>(() => db.InsertSingle("items", Columns, Types, new List<object> { "tea", 1 }));
            // The first row of this batch is valid on its own; the single-row check at the end
            // shows none of the batch is kept.
            Assert.ThrowsAny<Exception>(() => db.InsertMultiple("items", Columns, Types, 2,
                new List<object[]> { new object[] { "soup", 450 }, new object[] { "tea", 100 } }));
            // QueryNoResult also fills {0} from its arguments, so this repeats the duplicate
            // through raw SQL.
            Assert.ThrowsAny<Exception>(() => db.QueryNoResult("INSERT INTO items (name, amount) VALUES ('tea', {0})", 5));
            Assert.ThrowsAny<Exception>(() => db.Query("SELECT * FROM missing"));
            Assert.ThrowsAny<Exception>(() => db.Query("SELECT * FROM missing", "missing", new Dictionary<string, string>()));
            // an error text with a brace in it reaches the caller as it is
            Assert.Throws<SQLiteException>(() => db.QueryNoResult("UPDATE items SET amount = {{"));

            // After all the failures, only the first tea row, with amount 200, is left.
            List<object[]> rows = db.Query("SELECT name, amount FROM items");
            Assert.Single(rows);
            Assert.Equal(200L, rows[0][1]);
        }
    }
}
