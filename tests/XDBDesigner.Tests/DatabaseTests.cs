/*
 * Checks that the loader reads the same two related tables from a live database by two routes,
 * over SqlClient and over a PostgreSQL connection through the dictionary views. The constructor
 * rebuilds the schema before every test, so both facts start from identical customer and orders
 * tables. AssertTables holds what both routes must agree on: order, IDs, keys, indexes,
 * nullability, types, name and layout. Each fact then checks the few values where the routes
 * differ, namely the width of a text column and where a field title comes from.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Npgsql;
using XDBDesignerDom;
using XDesignerDom;
using Xunit;

namespace XDBDesigner.Tests
{
    /// <summary>
    /// Imports through the stand-ins that tests/run.sh starts: XDB_SQLSERVER is the SqlClient
    /// connection string of the SQL Server stand-in, XDB_PG the PostgreSQL database beneath it, which
    /// also holds the Oracle dictionary views.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Fails fast with the variable's name when it is absent, so a run without the prepared
        /// databases stops here rather than at a connection error.
        /// </summary>
        private static string Setting(string name)
        {
            return Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException(name + " is not set: run tests/run.sh");
        }

        /// <summary>
        /// xUnit creates a new instance for each fact, so this reset runs before every test. Both
        /// tables are dropped in one statement because orders references customer. The comment on
        /// customer.name is what the Oracle route later reads back as a title.
        /// </summary>
        public DatabaseTests()
        {
            using (NpgsqlConnection pg = new NpgsqlConnection(Setting("XDB_PG")))
            {
                pg.Open();
                new NpgsqlCommand("DROP TABLE IF EXISTS orders, customer; "
                    + "CREATE TABLE customer (id int PRIMARY KEY, code varchar(20) UNIQUE, name varchar(50) NOT NULL, note text); "
                    + "CREATE TABLE orders (order_id int PRIMARY KEY, customer_id int NOT NULL REFERENCES customer (id), amount numeric(10,2)); "
                    + "COMMENT ON COLUMN customer.name IS '名称'", pg).ExecuteNonQuery();
            }
        }

        private static DesignDBFieldElement Field(DesignDBDocument doc, string table, string field)
        {
            // Single throws when the table name is missing or repeated.
            return ((DesignDBTableElement)doc.Items.Single(e => ((DesignDBTableElement)e).Name == table)).GetField(field);
        }

        /// <summary>
        /// A primary key also counts as indexed, a UNIQUE column is indexed without being a key,
        /// and a foreign key column is not indexed. Type names are the ones PostgreSQL reports, and
        /// every table must be placed right of zero and be at least 100 wide.
        /// </summary>
        private static void AssertTables(DesignDBDocument doc)
        {
            Assert.Equal(new[] { "customer", "orders" }, doc.Items.Select(e => ((DesignDBTableElement)e).Name));
            Assert.Equal(new[] { "customer.id", "customer.code", "customer.name", "customer.note" }, doc.Items[0].Items.Select(e => e.ID));
            Assert.True(Field(doc, "customer", "id").FieldPrimaryKey && Field(doc, "customer", "id").FieldIndexed);
            Assert.True(!Field(doc, "customer", "code").FieldPrimaryKey && Field(doc, "customer", "code").FieldIndexed);
            Assert.False(Field(doc, "orders", "customer_id").FieldIndexed);
            Assert.False(Field(doc, "customer", "name").FieldNullable);
            Assert.True(Field(doc, "customer", "note").FieldNullable);
            Assert.Equal("character varying", Field(doc, "customer", "code").FieldType);
            Assert.Equal("20", Field(doc, "customer", "code").FieldWidth);
            Assert.Equal("integer", Field(doc, "orders", "order_id").FieldType);
            Assert.Equal("xdbtest", doc.Name);
            Assert.False(doc.Loading);
            Assert.True(doc.Items.All(e => e.Left > 0 && e.Width >= 100));
        }

        [Fact]
        public void SqlServerImportThroughTheStandIn()
        {
            DesignDBDocument doc = new DesignDBDocument();
            DBDocumentLoader loader = new DBDocumentLoader(doc);
            // As menuOpenSQLServer_Click does with the string that dlgSQLServer returns.
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = Setting("XDB_SQLSERVER");
                conn.Open();
                // Seven is the field count over both tables: four in customer plus three in
                // orders.
                Assert.Equal(7, loader.LoadFromSQLServer(conn));
            }
            AssertTables(doc);
            // This route gives an empty width for a text column and uses the field name as the
            // title instead of the column comment.
            Assert.Equal("", Field(doc, "customer", "note").FieldWidth);
            Assert.Equal("name", Field(doc, "customer", "name").Title);
        }

        [Fact]
        public void OracleImportThroughTheDictionaryViews()
        {
            DesignDBDocument doc = new DesignDBDocument();
            using (NpgsqlConnection conn = new NpgsqlConnection(Setting("XDB_PG")))
            {
                conn.Open();
                Assert.Equal(7, new DBDocumentLoader(doc).LoadFromOracle(conn));
            }
            AssertTables(doc);
            // This route carries the column comment into the title. The numeric(10,2) column
            // reports its precision, 10, as the width.
            Assert.Equal("名称", Field(doc, "customer", "name").Title);
            Assert.Equal("10", Field(doc, "orders", "amount").FieldWidth);
        }
    }
}
