/*
 * Exercises the document model without a database. It covers importing a .pdm model file, clearing
 * on an empty model, saving and reloading a document as XML, the table description XML, and how a
 * table lays out its field rows and text. Each fact builds its own DesignDBDocument. Sample files
 * come from the data folder beside the test binaries through Data, which MainWindowTests also uses
 * to open the same model.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using XDBDesignerDom;
using XDesignerDom;
using Xunit;

namespace XDBDesigner.Tests
{
    public class DomTests
    {
        /// <summary>
        /// Resolves a sample file relative to the test output directory, not the working directory.
        /// </summary>
        internal static string Data(string name) { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name); }

        /// <summary>
        /// The cast is unchecked, so an index that points at a non-field element throws
        /// InvalidCastException.
        /// </summary>
        private static DesignDBFieldElement Field(DesignElement table, int index) { return (DesignDBFieldElement)table.Items[index]; }

        [Fact]
        public void PdmImportMakesGroupsTablesKeysAndLayout()
        {
            DesignDBDocument doc = new DesignDBDocument();
            int count = new DBDocumentLoader(doc).LoadFromPDMFile(Data("sample.pdm"));

            // CUSTOMER stands in both diagrams, so its three columns count twice.
            Assert.Equal(7, count);
            // The model's code becomes the document name and its display name the title. Each
            // diagram becomes a group, in the file's order.
            Assert.Equal("SALES", doc.Name);
            Assert.Equal("销售", doc.Title);
            Assert.Equal(new[] { "ORDERS_DIAGRAM", "CUSTOMER_DIAGRAM" }, doc.Items.Select(e => e.ID));
            DesignElement group = doc.Items[0], group2 = doc.Items[1];
            Assert.Equal(new[] { "CUSTOMER", "ORDERS" }, group.Items.Select(e => e.ID));
            // The first group holds two tables and the second holds CUSTOMER again, so AllTables
            // counts that second CUSTOMER as a table of its own.
            Assert.Equal(3, doc.AllTables.Count);

            DesignElement customer = group.Items[0];
            Assert.Equal(new[] { "CUSTOMER.ID", "CUSTOMER.CODE", "CUSTOMER.NAME" }, customer.Items.Select(e => e.ID));
            // CODE is indexed without being a key, so the key flag and the index flag are read
            // separately.
            Assert.Equal(new[] { true, false, false }, customer.Items.Select(e => ((DesignDBFieldElement)e).FieldPrimaryKey));
            Assert.Equal(new[] { true, true, false }, customer.Items.Select(e => ((DesignDBFieldElement)e).FieldIndexed));
            Assert.Equal("varchar", Field(customer, 1).FieldType);
            Assert.Equal("20", Field(customer, 1).FieldWidth);
            Assert.Equal("代码", Field(customer, 1).Title);
            // A column without a length leaves FieldWidth null here, whereas the SqlClient import
            // gives an empty string.
            Assert.Null(Field(customer, 0).FieldWidth);

            // Rect values times 0.017 give the places, which CompressClientSize moves to a 20 margin.
            Assert.Equal(new System.Drawing.Point(20, 20), customer.Bounds.Location);
            Assert.Equal(new System.Drawing.Point(224, 20), group.Items[1].Bounds.Location);
            Assert.Equal(100, customer.Width);
            // Field rows stack from the table's client top in steps of 20, one row per field.
            Assert.Equal(new[] { 0, 20, 40 }, customer.Items.Select(e => e.Top));
            // The group's client area reaches the right edge of ORDERS plus the same 20 margin:
            // 224 + 100 + 20 = 344.
            Assert.Equal(224 + 100 + 20, ((DesignElementContainer)group).ClientWidth);
            Assert.Equal(customer.Height + 40, ((DesignElementContainer)group).ClientHeight);
            // Groups start at 10,10 and are stacked downward with a 10 gap, so the second group's
            // top is 10 + first height + 10.
            Assert.Equal(new System.Drawing.Point(10, 10), group.Bounds.Location);
            Assert.Equal(new System.Drawing.Point(10, 20 + group.Height), group2.Bounds.Location);
            Assert.Equal(new System.Drawing.Rectangle(0, 0, Math.Max(group.Width, group2.Width) + 20, 50 + group.Height + group2.Height), doc.Bounds);
        }

        [Fact]
        public void PdmWithoutModelClearsAndLoaderNeedsDocument()
        {
            // The document already holds a table, which shows that loading an empty <Model/>
            // clears existing items, returns zero fields and still switches Loading off.
            DesignDBDocument doc = new DesignDBDocument();
            doc.Add(new DesignDBTableElement());
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<Model/>");
            Assert.Equal(0, new DBDocumentLoader(doc).LoadFromPDMXMLDocument(xml));
            Assert.Empty(doc.Items);
            Assert.False(doc.Loading);
            // A loader built without a document refuses to load rather than working on nothing.
            Assert.Throws<InvalidOperationException>(() => new DBDocumentLoader().LoadFromPDMXMLDocument(xml));
        }

        [Fact]
        public void DocumentSavesAndLoadsGroupTableFieldsAndLink()
        {
            DesignDBDocument doc = new DesignDBDocument();
            DesignDBTableGroupElement group = new DesignDBTableGroupElement { Name = "G1", Title = "组", Left = 15, Top = 25 };
            doc.Add(group);
            group.SetClientSize(300, 200);
            DesignDBTableElement table = new DesignDBTableElement { Name = "T1", Title = "表", ID = "T1", Left = 30, Top = 40 };
            group.Add(table);
            table.Add(new DesignDBFieldElement { Name = "A", ID = "T1.A", FieldType = "int", FieldPrimaryKey = true });
            table.Add(new DesignDBFieldElement { Name = "B", ID = "T1.B", FieldType = "varchar", FieldWidth = "10", FieldNullable = false });
            // The link lives in the document itself, not in the group, and holds its two fields by
            // reference. On reload it must resolve to the reloaded field objects.
            DesignDBFieldLinkElement link = new DesignDBFieldLinkElement { ID = "L", Element1 = table.Items[0], Element2 = table.Items[1], AX1 = 5, AY1 = 6 };
            doc.Add(link);
            link.RefreshBounds();
            string file = Path.GetTempFileName();
            doc.Save(file);

            // Defaults are left out of the compressed XML.
            string xml = File.ReadAllText(file);
            // Splitting on the attribute name and subtracting one counts its occurrences. Exactly
            // one means only field B, whose false differs from the default true, was written.
            Assert.Equal(1, xml.Split(new[] { "FieldNullable" }, StringSplitOptions.None).Length - 1);
            Assert.DoesNotContain("CaptionBackColor", xml);

            DesignDBDocument loaded = new DesignDBDocument();
            loaded.Load(file);
            Assert.Equal(file, loaded.FileName);
            DesignDBTableGroupElement g = (DesignDBTableGroupElement)loaded.Items[0];
            Assert.Equal(new System.Drawing.Rectangle(15, 25, 300, group.Height), g.Bounds);
            Assert.Equal("组", g.Title);
            DesignDBTableElement t = (DesignDBTableElement)g.Items[0];
            Assert.Equal(new System.Drawing.Point(30, 40), t.Bounds.Location);
            // -1 is the ARGB of opaque white, which is what the caption colour reads back as when
            // it was never set.
            Assert.Equal(-1, t.CaptionBackColor.ToArgb());
            Assert.Equal(new[] { "A", "B" }, t.Items.Select(e => ((DesignDBFieldElement)e).Name));
            Assert.True(Field(t, 0).FieldPrimaryKey);
            Assert.True(Field(t, 0).FieldNullable);
            Assert.False(Field(t, 1).FieldNullable);
            Assert.Equal("10", Field(t, 1).FieldWidth);
            DesignDBFieldLinkElement l = (DesignDBFieldLinkElement)loaded.Items[1];
            Assert.Same(t.Items[0], l.Element1);
            Assert.Same(t.Items[1], l.Element2);
            // The link's colour was never set, so the reloaded link is expected to carry the
            // default red.
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), l.Color.ToArgb());
            Assert.Equal(link.X1, l.X1);
            Assert.Equal(link.Y2, l.Y2);
        }

        [Fact]
        public void TableInformationReadsAndWritesXml()
        {
            XmlDocument xml = new XmlDocument();
            // Flags are written as 1 and 0. Since only two fields result, the non-field element is
            // ignored.
            xml.LoadXml("<table name='T' description='d'><field name='A' type='int' key='1' indexed='1' nullable='0'/>"
                + "<field name='B' type='char' width='5' nullable='1'/><other/></table>");
            TableInformation table = new TableInformation();
            table.FromXML(xml.DocumentElement);
            // Reading the same XML twice still yields two fields, so FromXML does not add them
            // again.
            table.FromXML(xml.DocumentElement);
            Assert.Equal(2, table.Count);
            // Lookup by name ignores case, and FullName joins the table and field names with a
            // dot.
            Assert.Equal("T.A", table["a"].FullName);
            Assert.True(table[0].PrimaryKey && table[0].Indexed && !table[0].Nullable);
            Assert.True(table[1].Nullable && !table[1].PrimaryKey);
            // A missing width attribute reads as an empty string, not null.
            Assert.Equal("", table[0].FieldWidth);

            XmlElement written = xml.CreateElement("table");
            table.ToXML(written);
            TableInformation again = new TableInformation();
            again.FromXML(written);
            Assert.Equal("d", again.Description);
            Assert.Equal("5", again["B"].FieldWidth);
            // ToXML writes both flags for every field as 1 or 0, including values that the input
            // left out.
            Assert.Equal(new[] { "1", "0" }, written.ChildNodes.Cast<XmlElement>().Select(e => e.GetAttribute("key")));
            Assert.Equal(new[] { "0", "1" }, written.ChildNodes.Cast<XmlElement>().Select(e => e.GetAttribute("nullable")));
        }

        [Fact]
        public void TableLaysOutRowsAndFollowsFieldText()
        {
            DesignDBDocument doc = new DesignDBDocument();
            DesignDBTableElement table = new DesignDBTableElement { Name = "T" };
            doc.Add(table);
            table.Width = 300;
            // With no fields, a layout keeps a width that was set by hand.
            table.ExecuteLayout();
            Assert.Equal(300, table.Width);

            for (int i = 0; i < 3; i++)
                table.Add(new DesignDBFieldElement { Name = "F" + i, FieldType = "int" });
            table.RefreshSize();
            // Each row is 20 high, so three fields give tops 0, 20 and 40 and a client height of
            // 60. With short text, the table and its rows fall back to 100 wide.
            Assert.Equal(new[] { 0, 20, 40 }, table.Items.Select(e => e.Top));
            Assert.Equal(60, table.ClientHeight);
            Assert.Equal(100, table.Width);
            Assert.True(table.Items.All(e => e.Width == 100 && e.Height == 20));
            // Row text is the name, a space and the type, with a set width added in brackets.
            Assert.Equal("F1 int", table.Items[1].Text);

            Field(table, 1).FieldWidth = "8";
            Assert.Equal("F1 int(8)", table.Items[1].Text);
            // A 60-character name widens the table past 100 and every row follows the table width.
            // Shorter names are padded with spaces to the longest: F0 plus 58 spaces matches the
            // 60 characters.
            Field(table, 1).Name = new string('N', 60);
            Assert.True(table.Width > 100);
            Assert.True(table.Items.All(e => e.Width == table.Width));
            Assert.StartsWith("F0" + new string(' ', 58) + " int", table.Items[0].Text);

            // LabelText joins name and title while both are shown and drops the name when
            // ShowObjectName is off. With titles hidden it falls back to the name, even with names
            // off.
            doc.ShowObjectTitle = true;
            Field(table, 0).Title = "标题";
            Assert.Equal("F0 标题", Field(table, 0).LabelText);
            doc.ShowObjectName = false;
            Assert.Equal("标题", Field(table, 0).LabelText);
            doc.ShowObjectTitle = false;
            Assert.Equal("F0", Field(table, 0).LabelText);

            // Changing FieldType updates the float and integer checks at once.
            Field(table, 2).FieldType = "float";
            Assert.True(Field(table, 2).IsFloatField);
            Assert.False(Field(table, 2).IsIntegerField);
        }
    }
}
