/*
 * Covers editing commands on a document without any window. It checks copy and paste going only
 * where the current element's container accepts them, and deleting a field together with its links
 * under undo and redo. It also checks rendering a table to a bitmap. Every fact builds its tables
 * through Table. Tests run one at a time because the copy buffer is shared across the process.
 */
using System.Drawing;
using System.Linq;
using XDBDesignerDom;
using XDesignerDom;
using Xunit;

// The copy buffer and the WinForms tests share process state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XDBDesigner.Tests
{
    public class EditingTests
    {
        /// <summary>
        /// Adds int fields with table.field IDs. Fields are added before RefreshSize so the
        /// returned table's height already covers every row.
        /// </summary>
        private static DesignDBTableElement Table(DesignElementContainer parent, string name, params string[] fields)
        {
            DesignDBTableElement table = new DesignDBTableElement { Name = name, ID = name };
            parent.Add(table);
            foreach (string f in fields)
                table.Add(new DesignDBFieldElement { Name = f, ID = name + "." + f, FieldType = "int" });
            table.RefreshSize();
            return table;
        }

        [Fact]
        public void PasteGoesOnlyWhereTheContainerAllows()
        {
            DesignDBDocument doc = new DesignDBDocument();
            DesignDBTableGroupElement group = new DesignDBTableGroupElement();
            doc.Add(group);
            DesignDBTableElement table = Table(doc, "T", "A", "B");
            // Copy is unavailable until some element is current.
            Assert.False(doc.CanCopy);
            doc.SetCurrentElement(table);
            doc.Copy();
            Assert.True(doc.CanPaste);

            // With the document current, the paste is appended as its third item and becomes
            // current. It is a new object with the same bounds and field rows.
            doc.SetCurrentElement(doc);
            doc.Paste();
            DesignDBTableElement copy = (DesignDBTableElement)doc.Items[2];
            Assert.NotSame(table, copy);
            Assert.Same(copy, doc.CurrentElement);
            Assert.Equal(new[] { "A int", "B int" }, copy.Items.Select(e => e.Text));
            Assert.Equal(table.Bounds, copy.Bounds);

            // A group accepts a pasted table, and one undo takes it out again.
            doc.SetCurrentElement(group);
            doc.Paste();
            Assert.Equal("T", ((DesignDBTableElement)group.Items.Single()).Name);
            doc.UndoList.Undo();
            Assert.Empty(group.Items);

            // A field goes into the table that holds the current field, never into the document.
            doc.SetCurrentElement(table.Items[0]);
            doc.Copy();
            doc.SetCurrentElement(doc);
            doc.Paste();
            Assert.Equal(3, doc.Items.Count);
            Assert.Same(doc, doc.CurrentElement);
            // With a field current, the copied field goes into that field's table and ends up
            // third.
            doc.SetCurrentElement(table.Items[1]);
            doc.Paste();
            Assert.Equal(new[] { "A", "B", "A" }, table.Items.Select(e => ((DesignDBFieldElement)e).Name));
        }

        [Fact]
        public void DeletingAFieldTakesItsLinksAndUndoesBoth()
        {
            DesignDBDocument doc = new DesignDBDocument();
            DesignDBTableElement table = Table(doc, "T", "A", "B");
            DesignDBTableElement other = Table(doc, "U", "C");
            DesignDBFieldLinkElement link = new DesignDBFieldLinkElement { Element1 = other.Items[0], Element2 = table.Items[0] };
            doc.Add(link);

            doc.SetCurrentElement(table.Items[0]);
            // Deleting the field also removes the link that points at it, leaving only the two
            // tables. The selection moves to the owning table, whose client area shrinks to a
            // single 20-high row.
            doc.DeleteSelection();
            Assert.Equal(new[] { "B" }, table.Items.Select(e => ((DesignDBFieldElement)e).Name));
            Assert.Equal(2, doc.Items.Count);
            Assert.Same(table, doc.CurrentElement);
            Assert.Equal(20, table.ClientHeight);

            // Undo puts back both the field and the link, as the document's third item and still
            // bound to the same field object. Redo removes both again.
            doc.UndoList.Undo();
            Assert.Equal(new[] { "A", "B" }, table.Items.Select(e => ((DesignDBFieldElement)e).Name));
            Assert.Same(link, doc.Items[2]);
            Assert.Same(table.Items[0], link.Element2);
            doc.UndoList.Redo();
            Assert.Single(table.Items);
            Assert.Equal(2, doc.Items.Count);
        }

        [Fact]
        public void ImageOfATableHasItsSizePlusTheMargin()
        {
            DesignDBDocument doc = new DesignDBDocument();
            DesignDBTableElement table = Table(doc, "T", "A", "B");
            table.Left = 40;
            table.Top = 30;
            // At scale 1 with a margin of 10, the image is 20 larger each way than the table. It
            // is white in the margin corner and shows the table's back colour just inside its far
            // corner.
            Bitmap bmp = new ElementImageBuilder(table).CreateBMP(1.0f, 10, false);
            Assert.Equal(new Size(table.Width + 20, table.Height + 20), bmp.Size);
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(3, 3).ToArgb());
            Assert.Equal(table.BackColor.ToArgb(), bmp.GetPixel(10 + table.Width - 3, 10 + table.Height - 3).ToArgb());
            // At half scale the table shrinks, but the 20 of margin stays unscaled.
            Assert.Equal(new Size(table.Width + 20, table.Height + 20), new ElementImageBuilder(table).CreateBMP(0.5f, 10, false).Size + new Size(table.Width / 2, table.Height / 2));
        }
    }
}
