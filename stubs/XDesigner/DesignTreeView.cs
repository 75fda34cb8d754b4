// Replacement for the maker's design library, which cannot be had: written from the callers in src/.
// The element tree and the helper that joins the tree, the property list and the document.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using XDesignerDom;
using XDesignerProperty;

namespace XDesigner.Designer
{
    /// <summary>One node per element, with its LabelText and image.</summary>
    public class DesignTreeView : TreeView
    {
        private DesignDocument myDocument;

        public bool EnableDoDragDrop { get; set; }

        public DesignDocument Document
        {
            get { return myDocument; }
            set
            {
                myDocument = value;
                ImageList images = null;
                if (value != null && value.ImageList != null)
                {
                    images = new ImageList();
                    for (int i = 0; i < value.ImageList.Count; i++)
                        images.Images.Add(value.ImageList[i]);
                }
                ImageList = images;
            }
        }

        public void RefreshView()
        {
            BeginUpdate();
            Nodes.Clear();
            if (myDocument != null)
                Nodes.Add(CreateNode(myDocument));
            ExpandAll();
            EndUpdate();
            if (myDocument != null)
                SelectedElement = myDocument.CurrentElement;
        }

        private TreeNode CreateNode(DesignElement element)
        {
            TreeNode node = new TreeNode();
            node.Tag = element;
            SetNode(node, element);
            foreach (DesignElement child in element.Items)
                node.Nodes.Add(CreateNode(child));
            return node;
        }

        private void SetNode(TreeNode node, DesignElement element)
        {
            node.Text = element.LabelText ?? "";
            node.ImageIndex = node.SelectedImageIndex = myDocument.GetImageIndex(element);
        }

        private static TreeNode FindNode(TreeNodeCollection nodes, DesignElement element)
        {
            foreach (TreeNode node in nodes)
            {
                TreeNode found = node.Tag == element ? node : FindNode(node.Nodes, element);
                if (found != null)
                    return found;
            }
            return null;
        }

        public DesignElement SelectedElement
        {
            get { return SelectedNode == null ? null : SelectedNode.Tag as DesignElement; }
            set
            {
                TreeNode node = value == null ? null : FindNode(Nodes, value);
                if (node != SelectedNode)
                    SelectedNode = node;
            }
        }

        public void AddElement(DesignElement element)
        {
            TreeNode parent = element.Parent == null ? null : FindNode(Nodes, element.Parent);
            if (parent != null)
                parent.Nodes.Insert(Math.Min(element.Parent.Items.IndexOf(element), parent.Nodes.Count), CreateNode(element));
        }

        public void UpdateElement(DesignElement element)
        {
            TreeNode node = FindNode(Nodes, element);
            if (node != null)
                SetNode(node, element);
        }

        public void RemoveElement(DesignElement element)
        {
            TreeNode node = FindNode(Nodes, element);
            if (node != null)
                node.Remove();
        }
    }

    public enum AlignActionStyle
    {
        /// <summary>The selected siblings are painted last, over the others.</summary>
        BringToFront,
        /// <summary>The selected siblings are painted first, under the others.</summary>
        SendToBack
    }

    public class DesignerHelper
    {
        private readonly DesignDocument myDocument;

        public DesignerHelper()
        {
        }

        public DesignerHelper(DesignDocument document) { myDocument = document; }

        public DesignTreeView TreeView { get; set; }
        public PropertyListControl PropertyList { get; set; }

        public string GetTagName(Type t) { return DesignSerializationInfoList.GetTagName(t); }

        /// <summary>
        /// Sets the edited property on the bound element with undo, marks the document modified,
        /// refreshes tree and view and raises ElementPropChanged. Text that does not convert is
        /// dropped and the list shows the value again.
        /// </summary>
        public void UpdatePropertyValue(PropertyList list, PropertyListItem item)
        {
            DesignElement element = PropertyList.BindObject as DesignElement;
            if (element == null)
                return;
            PropertyInfo p = element.GetType().GetProperty(item.Name);
            object oldValue = p.GetValue(element, null), newValue;
            try
            {
                newValue = DesignSerializationInfoList.FromText(item.Value, p.PropertyType);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                PropertyList.ReSetObject();
                return;
            }
            SetValue(element, p, newValue);
            myDocument.UndoList.BeginLog();
            myDocument.UndoList.Add(() => SetValue(element, p, oldValue), () => SetValue(element, p, newValue));
            myDocument.UndoList.EndLog();
            myDocument.Modified = true;
            myDocument.OnDesignerEvent(DesignerEventStyles.ElementPropChanged, element);
        }

        private void SetValue(DesignElement element, PropertyInfo p, object value)
        {
            p.SetValue(element, value, null);
            myDocument.ElementLocationChange(element);
            if (TreeView != null)
                TreeView.UpdateElement(element);
            myDocument.UpdateView();
        }

        /// <summary>
        /// Moves the selected siblings, in their order, to the end (BringToFront) or the start
        /// (SendToBack) of their parent's children, which is the order they are painted in and
        /// laid out by; one undo step.
        /// </summary>
        public void AlignElement(AlignActionStyle style)
        {
            DesignElementList selection = myDocument.Selection;
            if (selection.Count == 0)
                return;
            DesignElementContainer parent = selection[0].Parent;
            DesignElement[] oldOrder = parent.Items.ToArray(), others = oldOrder.Except(selection).ToArray();
            DesignElement[] newOrder = (style == AlignActionStyle.BringToFront ? others.Concat(selection) : selection.Concat(others)).ToArray();
            SetOrder(parent, newOrder);
            myDocument.UndoList.BeginLog();
            myDocument.UndoList.Add(() => SetOrder(parent, oldOrder), () => SetOrder(parent, newOrder));
            myDocument.UndoList.EndLog();
            myDocument.Modified = true;
        }

        private static void SetOrder(DesignElementContainer parent, DesignElement[] order)
        {
            parent.Items.Clear();
            parent.Items.AddRange(order);
            parent.Resize();
        }
    }
}
