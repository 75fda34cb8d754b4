/*
 * Drives the real main window in process. It shows the form, then calls its private toolbar, menu,
 * mouse and property handlers through reflection, and checks the document, tree view, property
 * list and undo state together. Helpers reach private fields and methods by name, so renaming one
 * in frmXDBDesigner breaks these tests only at run time. Modal dialogs are answered by a timer
 * that cancels them. Dispose clears Modified before disposing the form, because an edited document
 * is shown below to raise a prompt.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using XDBDesignerDom;
using XDesigner.Designer;
using XDesignerDom;
using XDesignerProperty;
using Xunit;

namespace XDBDesigner.Tests
{
    /// <summary>Drives the main window as StartApplication creates it, calling its handlers directly.</summary>
    public class MainWindowTests : IDisposable
    {
        /// <summary>
        /// Only private instance members are found; a wrong name makes GetField or GetMethod return
        /// null and the following call throw NullReferenceException.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly frmXDBDesigner form = new frmXDBDesigner();

        /// <summary>
        /// xUnit creates an instance per fact, so each test gets a freshly shown window. DoEvents
        /// lets it finish loading before any handler is called.
        /// </summary>
        public MainWindowTests()
        {
            form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            Doc.Modified = false;
            form.Dispose();
        }

        private T Get<T>(string name) { return (T)typeof(frmXDBDesigner).GetField(name, Private).GetValue(form); }
        private void Call(string name, params object[] args) { typeof(frmXDBDesigner).GetMethod(name, Private).Invoke(form, args); }
        /// <summary>
        /// Invokes the toolbar handler as if the named button had been clicked, with a null sender.
        /// </summary>
        private void Click(string button) { Call("myToolbar_ButtonClick", null, new ToolBarButtonClickEventArgs(Get<ToolBarButton>(button))); }
        private DesignDBDocument Doc { get { return Get<DesignDBDocument>("myDocument"); } }
        private DesignEditControl Panel { get { return Get<DesignEditControl>("myDesignControl"); } }
        private DesignTreeView Tree { get { return Get<DesignTreeView>("myTreeView"); } }
        private PropertyListControl Properties { get { return Get<PropertyListControl>("myPropertyList"); } }

        /// <summary>A mouse event at a point in document units.</summary>
        private void Mouse(string method, int x, int y)
        {
            // Points are given in document units. Adding AutoScrollPosition, which is negative
            // once scrolled, turns them into panel client coordinates; zoom is not taken into
            // account.
            System.Drawing.Point p = Panel.AutoScrollPosition;
            // Calls Control's protected mouse methods directly, so no real input is needed.
            typeof(Control).GetMethod(method, Private).Invoke(Panel, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x + p.X, y + p.Y, 0) });
        }

        private void Drag(int x1, int y1, int x2, int y2)
        {
            Mouse("OnMouseDown", x1, y1);
            Mouse("OnMouseMove", x2, y2);
            Mouse("OnMouseUp", x2, y2);
        }

        private DesignDBTableElement NewTable(int x, int y, params string[] fields)
        {
            // A table is created by choosing the tool and dragging its rectangle, and the new
            // table becomes current.
            Click("btnNewTable");
            Drag(x, y, x + 150, y + 60);
            DesignDBTableElement table = (DesignDBTableElement)Doc.CurrentElement;
            foreach (string name in fields)
            {
                // Each new field becomes current, so the table is made current again before the
                // next click.
                Doc.SetCurrentElement(table);
                Click("btnNewField");
                ((DesignDBFieldElement)Doc.CurrentElement).Name = name;
            }
            return table;
        }

        /// <summary>Runs the action, cancelling each modal window it opens; returns their captions.</summary>
        private string[] Dismissing(Action action)
        {
            var captions = new System.Collections.Generic.List<string>();
            // A WinForms Timer ticks on the UI thread inside the modal loop the action starts.
            // This lets it set DialogResult and end that loop.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // The snapshot is needed because closing forms changes OpenForms while it is
                    // being enumerated.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    {
                        captions.Add(f.Text);
                        f.DialogResult = DialogResult.Cancel;
                    }
                };
                timer.Start();
                action();
            }
            return captions.ToArray();
        }

        private static string[] Names(DesignElement table) { return table.Items.Select(e => ((DesignDBFieldElement)e).Name).ToArray(); }

        [Fact]
        public void NewTableAndFieldsFollowTheTreeAndPropertyListAndUndo()
        {
            Assert.Equal("NewDatabase", Doc.Name);
            Click("btnNewTable");
            // The table tool stays pushed until the drag ends, and then the pointer tool is pushed
            // again.
            Assert.True(Get<ToolBarButton>("btnNewTable").Pushed);
            Drag(40, 50, 200, 120);
            DesignDBTableElement table = Assert.IsType<DesignDBTableElement>(Doc.Items.Single());
            // Names count from 0 for each kind: Table0, NewField0, NewField1, and Link0 below.
            Assert.Equal("Table0", table.Name);
            Assert.Equal(new System.Drawing.Point(40, 50), table.Bounds.Location);
            Assert.True(Get<ToolBarButton>("btnPoint").Pushed);
            Assert.Same(table, Tree.SelectedElement);

            Click("btnNewField");
            Click("btnNewField");
            Assert.Equal(new[] { "NewField0", "NewField1" }, Names(table));
            Assert.Same(table.Items[1], Tree.SelectedElement);
            Assert.Same(table.Items[1], Properties.BindObject);
            // For a field, the property list offers type names and formats as drop-down choices.
            Assert.Contains("varchar", ((PropertyStringItem)Properties.Items["FieldType"]).ListItems);
            Assert.Contains("YYYYMMDD", ((PropertyStringItem)Properties.Items["FieldFormat"]).ListItems);
            Assert.True(Doc.Modified);

            // Undo removes the last field from the model and the tree, binds the property list to
            // the table and enables redo. Redo restores the field and disables itself again.
            Click("btnUndo");
            Assert.Equal(new[] { "NewField0" }, Names(table));
            Assert.Single(Tree.Nodes[0].Nodes[0].Nodes);
            Assert.Same(table, Properties.BindObject);
            Assert.True(Get<ToolBarButton>("btnRedo").Enabled);
            Click("btnRedo");
            Assert.Equal(new[] { "NewField0", "NewField1" }, Names(table));
            Assert.False(Get<ToolBarButton>("btnRedo").Enabled);
        }

        [Fact]
        public void LinkIsDraggedFromFieldToFieldAndMovesWithItsTable()
        {
            DesignDBTableElement left = NewTable(20, 20, "A"), right = NewTable(300, 20, "B");
            Click("btnNewLink");
            // Each point is 30 into a table and 10 below the top of its last 20-high row, which
            // with one field is that field's row. The link therefore runs from the left field to
            // the right one.
            Drag(20 + 30, 20 + (left.Height - 20) + 10, 300 + 30, 20 + (right.Height - 20) + 10);
            DesignDBFieldLinkElement link = Assert.IsType<DesignDBFieldLinkElement>(Doc.Items.Last());
            Assert.Same(left.Items[0], link.Element1);
            Assert.Same(right.Items[0], link.Element2);
            Assert.Equal("Link0", link.ID);

            // Dragging the right table by its caption moves the link's end with it.
            int x2 = link.X2;
            // Pressing at 310,25, inside the right table's caption, and releasing 50 right and 60
            // down moves the table to 350,80. The link's end shifts by the same 50 and the
            // property list shows the new Left; one undo restores both.
            Drag(310, 25, 360, 85);
            Assert.Equal(new System.Drawing.Point(350, 80), right.Bounds.Location);
            Assert.Equal(x2 + 50, link.X2);
            Assert.Equal("350", Properties.Items["Left"].Value);
            Assert.True(Get<ToolBarButton>("btnUndo").Enabled);
            Click("btnUndo");
            Assert.Equal(new System.Drawing.Point(300, 20), right.Bounds.Location);
            Assert.Equal(x2, link.X2);
        }

        [Fact]
        public void OpeningFromSqlServerAsksToSaveAnEditedDocument()
        {
            NewTable(20, 20, "A");
            // With an edited document, the command first asks the question captioned 系统提示.
            // Cancelling it leaves the document and its Modified flag untouched.
            Assert.Equal(new[] { "系统提示" }, Dismissing(() => Call("menuOpenSQLServer_Click", null, EventArgs.Empty)));
            Assert.Single(Doc.Items);
            Assert.True(Doc.Modified);
        }

        [Fact]
        public void BringFrontAndSendToBackChangeThePaintingOrderWithUndo()
        {
            DesignDBTableElement first = NewTable(20, 20, "A"), second = NewTable(300, 20, "B");
            Doc.SetCurrentElement(first);
            // Items order is the painting order. Bring to front moves the first table to the end,
            // send to back moves it to the start, and undo reverses only the last change.
            Click("btnBringFront");
            Assert.Equal(new DesignElement[] { second, first }, Doc.Items);
            Click("btnSendToBack");
            Assert.Equal(new DesignElement[] { first, second }, Doc.Items);
            Click("btnUndo");
            Assert.Equal(new DesignElement[] { second, first }, Doc.Items);
        }

        [Fact]
        public void SortOrdersTheFieldsOfTheCurrentTable()
        {
            DesignDBTableElement table = NewTable(20, 20, "B", "A", "C");
            // The current element is the last new field, and sorting applies to its table. It
            // reorders the fields by name and lays out the rows again from 0 in steps of 20.
            Click("btnSortAsc");
            Assert.Equal(new[] { "A", "B", "C" }, Names(table));
            Assert.Equal(new[] { 0, 20, 40 }, table.Items.Select(e => e.Top));
            Click("btnSortDesc");
            Assert.Equal(new[] { "C", "B", "A" }, Names(table));
        }

        [Fact]
        public void ZoomScalesTheViewAndComesBack()
        {
            // One zoom-in step multiplies by 4/3, and the panel, the document's runtime scale and
            // the scroll area all follow. One zoom-out step returns to 1, and clear zoom resets to
            // 1 after a further step out.
            Click("btnZoomin");
            Assert.Equal(4f / 3f, Panel.XZoomRate, 4);
            Assert.Equal(4f / 3f, Doc.RuntimeScaleRate, 4);
            Assert.Equal((int)(Doc.Width * 4f / 3f), Panel.AutoScrollMinSize.Width);
            Click("btnZoomout");
            Assert.Equal(1f, Panel.YZoomRate, 4);
            Click("btnZoomout");
            Click("btnClearZoom");
            Assert.Equal(1f, Panel.XZoomRate);
        }

        [Fact]
        public void CopyAndPasteThroughTheToolbar()
        {
            DesignDBTableElement table = NewTable(20, 20, "A");
            Doc.SetCurrentElement(table);
            // Copy enables paste. The pasted table becomes current, so delete removes it again
            // from both the model and the tree.
            Click("btnCopy");
            Assert.True(Get<ToolBarButton>("btnPaste").Enabled);
            Doc.SetCurrentElement(Doc);
            Click("btnPaste");
            Assert.Equal(2, Doc.AllTables.Count);
            Assert.Equal(2, Tree.Nodes[0].Nodes.Count);
            Click("btnDelete");
            Assert.Single(Doc.AllTables);
            Assert.Single(Tree.Nodes[0].Nodes);
        }

        [Fact]
        public void ShowAndEditNameOrTitle()
        {
            DesignDBTableElement table = NewTable(20, 20, "A");
            DesignDBFieldElement field = (DesignDBFieldElement)table.Items[0];
            // A new field's title is 新增字段 plus a counter, and the label shows the name then the
            // title. Unticking the name box leaves the title alone in the label, the tree and the
            // row text, where a new field's type is char(50).
            Assert.Equal("A 新增字段0", field.LabelText);
            Get<CheckBox>("chkShowObjectName").Checked = false;
            Assert.Equal("新增字段0", field.LabelText);
            Assert.Equal("新增字段0", Tree.Nodes[0].Nodes[0].Nodes[0].Text);
            Assert.StartsWith("新增字段0 char(50)", field.Text);

            // A double click edits the title in place while 编辑对象标题 is on; Enter commits with undo.
            Get<RadioButton>("rdEditTitle").Checked = true;
            Doc.SetCurrentElement(field);
            // A double click opens a TextBox over the panel holding the title. Enter commits it
            // after DoEvents, changing only the title, the tree text and the undo list.
            typeof(Control).GetMethod("OnDoubleClick", Private).Invoke(Panel, new object[] { EventArgs.Empty });
            TextBox editor = Panel.Controls.OfType<TextBox>().Single();
            Assert.Equal("新增字段0", editor.Text);
            editor.Text = "编号";
            typeof(Control).GetMethod("OnKeyDown", Private).Invoke(editor, new object[] { new KeyEventArgs(Keys.Enter) });
            Application.DoEvents();
            Assert.Equal("编号", field.Title);
            Assert.Equal("A", field.Name);
            Assert.Equal("编号", Tree.Nodes[0].Nodes[0].Nodes[0].Text);
            Click("btnUndo");
            Assert.Equal("新增字段0", field.Title);
        }

        [Fact]
        public void PropertyEditSetsTheValueWithUndo()
        {
            DesignDBTableElement table = NewTable(20, 20, "A");
            Doc.SetCurrentElement(table.Items[0]);
            PropertyListItem item = Properties.Items["FieldWidth"];
            item.Value = "12";
            // Setting Value and calling the handler is how the form applies an edit; the new width
            // shows in the row text at once.
            Call("myPropertyList_ValueChanged", Properties.Items, item);
            Assert.Equal("12", ((DesignDBFieldElement)table.Items[0]).FieldWidth);
            Assert.StartsWith("A 新增字段0 char(12)", table.Items[0].Text);
            item = Properties.Items["FieldNullable"];
            // The value no does not clear the flag here. One undo then brings the width back to
            // 50.
            item.Value = "no";
            Call("myPropertyList_ValueChanged", Properties.Items, item);
            Assert.True(((DesignDBFieldElement)table.Items[0]).FieldNullable);
            Click("btnUndo");
            Assert.Equal("50", ((DesignDBFieldElement)table.Items[0]).FieldWidth);
        }

        [Fact]
        public void RefreshShowsTheXmlOrTheTemplateOutput()
        {
            NewTable(20, 20, "A");
            Doc.SetCurrentElement(Doc);
            // With the document current and no template chosen, refresh shows the document's XML,
            // which includes default attributes such as FieldNullable True that the saved file
            // leaves out.
            Call("cmdRefreshSource_Click", null, EventArgs.Empty);
            string xml = Get<TextBox>("txtSource").Text;
            Assert.Contains("<DBDocument", xml);
            Assert.Contains("FieldNullable=\"True\"", xml);

            // The test host is not beside the program, so the template is named by its full path.
            ComboBox templates = Get<ComboBox>("cboTemplateList");
            // Selecting the added path makes the next refresh run that XSL over the document and
            // show its HTML.
            templates.SelectedIndex = templates.Items.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TableList.xsl"));
            Call("cmdRefreshSource_Click", null, EventArgs.Empty);
            string html = Get<TextBox>("txtSource").Text;
            Assert.Contains("<td>A</td>", html);
            Assert.Contains("Table0", html);
        }

        [Fact]
        public void OpensPdmAndXmlFiles()
        {
            // Opening a .pdm file gives one tree node per diagram, reports the table count in the
            // status bar and leaves the document unmodified.
            Call("OpenDocument", DomTests.Data("sample.pdm"));
            Assert.Equal(3, Doc.AllTables.Count);
            Assert.EndsWith("共显示数据表 3 张", Get<StatusBarPanel>("myStatusPanel").Text);
            Assert.Equal(2, Tree.Nodes[0].Nodes.Count);
            Assert.False(Doc.Modified);

            // The property list leaves a cleared document's field; an opened file keeps no earlier Desc.
            string file = Path.Combine(Path.GetTempPath(), "xdb-open.xml");
            Doc.Save(file);
            // A field is made current first, so the check shows that New rebinds the property list
            // to the emptied document.
            Doc.SetCurrentElement(Doc.AllTables[0].Items[0]);
            Click("btnNew");
            Assert.Empty(Doc.Items);
            Assert.Same(Doc, Properties.BindObject);
            Doc.Desc = "Server=earlier";
            Call("OpenDocument", file);
            Assert.Null(Doc.Desc);
            Assert.Equal(3, Doc.AllTables.Count);
            Assert.Equal(file, Doc.FileName);
            // The tree goes document, group, table, field, and each node's Tag holds its element.
            Assert.Equal("CUSTOMER.ID", Tree.Nodes[0].Nodes[0].Nodes[0].Nodes[0].Tag is DesignElement e ? e.ID : null);

            // A file that does not load is reported and leaves an empty document with no file name.
            File.WriteAllText(file, "<DBDocument><Table");
            // The truncated XML fails to load, and the error is shown under the caption 系统提示.
            // Afterwards the cursor is the default one again.
            Assert.Equal(new[] { "系统提示" }, Dismissing(() => Call("OpenDocument", file)));
            Assert.Empty(Doc.Items);
            Assert.Null(Doc.FileName);
            Assert.Equal(Cursors.Default, form.Cursor);
        }

        [Fact]
        public void TreeFollowsAClickOnThePanelAndThePanelFollowsTheTree()
        {
            DesignDBTableElement table = NewTable(20, 20, "A", "B");
            Doc.SetCurrentElement(Doc);
            // A click 10 above the table's bottom lands in its last 20-high row, field B. The
            // selection then shows in the tree and the property list, and selecting in the tree
            // sets the document's current element in turn.
            Mouse("OnMouseDown", 40, 20 + table.Height - 10);
            Mouse("OnMouseUp", 40, 20 + table.Height - 10);
            Assert.Same(table.Items[1], Doc.CurrentElement);
            Assert.Same(table.Items[1], Tree.SelectedElement);
            Assert.Same(table.Items[1], Properties.BindObject);

            Tree.SelectedElement = table.Items[0];
            Assert.Same(table.Items[0], Doc.CurrentElement);
            Assert.Same(table.Items[0], Properties.BindObject);
        }
    }
}
