// Replacement for the maker's design library, which cannot be had: written from the callers in src/.
// The property list: one editable row for each Browseable DesignProperty of the bound object.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using XDesignerDom;

namespace XDesignerProperty
{
    public delegate void PropertyListItemHandler(PropertyList list, PropertyListItem item);

    public class PropertyListItem
    {
        public PropertyListItem(string name, string value)
        {
            Name = name;
            Value = value;
        }
        public string Name { get; }
        /// <summary>The value as text.</summary>
        public string Value { get; set; }
        internal ComboBox Editor;
    }

    public class PropertyStringItem : PropertyListItem
    {
        private string[] myListItems;

        public PropertyStringItem(string name, string value) : base(name, value)
        {
        }

        /// <summary>The choices of the drop-down; typing stays allowed.</summary>
        public string[] ListItems
        {
            get { return myListItems; }
            set
            {
                myListItems = value;
                Editor.Items.Clear();
                if (value != null)
                    Editor.Items.AddRange(value);
                Editor.Text = Value;
            }
        }
    }

    public class PropertyList : List<PropertyListItem>
    {
        public PropertyListItem this[string name] { get { return Find(item => item.Name == name); } }
    }

    public class PropertyListControl : UserControl
    {
        public int ItemHeight { get; set; } = 20;
        public PropertyListItem SelectedItem { get; set; }
        public object BindObject { get; private set; }
        public PropertyList Items { get; } = new PropertyList();

        public event EventHandler AfterSetObject;
        /// <summary>Raised when the user commits an edit (Enter, a choice from the list, or leaving the row).</summary>
        public event PropertyListItemHandler ValueChanged;

        public void SetObject(object obj)
        {
            BindObject = obj;
            SelectedItem = null;
            Items.Clear();
            SuspendLayout();
            while (Controls.Count > 0)
                Controls[0].Dispose();
            AutoScrollPosition = Point.Empty;
            if (obj != null)
                foreach (DesignPropertyAttribute a in DesignSerializationInfoList.GetProperties(obj.GetType()))
                    if (a.Browseable)
                        AddRow(a.Name, obj.GetType().GetProperty(a.Name).PropertyType);
            ResumeLayout();
            AutoScrollMinSize = new Size(1, Items.Count * ItemHeight);
            AutoScrollPosition = Point.Empty;
            if (AfterSetObject != null)
                AfterSetObject(this, EventArgs.Empty);
        }

        private void AddRow(string name, Type type)
        {
            int top = Items.Count * ItemHeight;
            PropertyStringItem item = new PropertyStringItem(name, ReadValue(name));
            Controls.Add(new Label { Text = name, Bounds = new Rectangle(0, top, 80, ItemHeight), TextAlign = ContentAlignment.MiddleLeft });
            ComboBox box = new ComboBox { Bounds = new Rectangle(80, top, Math.Max(ClientSize.Width - 80 - SystemInformation.VerticalScrollBarWidth, 40), ItemHeight) };
            box.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            item.Editor = box;
            item.ListItems = type == typeof(bool) ? new[] { "True", "False" } : type.IsEnum ? Enum.GetNames(type) : null;
            box.Enter += (sender, e) => SelectedItem = item;
            box.Leave += (sender, e) => Commit(item);
            box.SelectionChangeCommitted += (sender, e) => Commit(item);
            box.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                    Commit(item);
            };
            Controls.Add(box);
            Items.Add(item);
        }

        private string ReadValue(string name)
        {
            return DesignSerializationInfoList.ToText(BindObject.GetType().GetProperty(name).GetValue(BindObject, null)) ?? "";
        }

        /// <summary>Rereads the values of the bound object.</summary>
        public void ReSetObject()
        {
            foreach (PropertyListItem item in Items)
                item.Editor.Text = item.Value = ReadValue(item.Name);
        }

        /// <summary>Raises ValueChanged after the editor's own event, since the handler may rebuild the list.</summary>
        private void Commit(PropertyListItem item)
        {
            Action commit = () =>
            {
                if (item.Editor.IsDisposed || item.Editor.Text == item.Value)
                    return;
                item.Value = item.Editor.Text;
                if (ValueChanged != null)
                    ValueChanged(Items, item);
            };
            if (IsHandleCreated)
                BeginInvoke(commit);
            else
                commit();
        }
    }
}
