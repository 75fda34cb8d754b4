// Replacement for the maker's design library, which cannot be had: written from the callers in src/.
// The element tree and the helper that joins the tree, the property list and the document.
using System;
using System.Drawing;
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
        /// <summary>The selected siblings take the current element's height.</summary>
        HoldHeight,
        /// <summary>The selected siblings take the current element's width.</summary>
        HoldWidth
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

        /// <summary>The selected siblings take the current element's height or width, as one undo step.</summary>
        public void AlignElement(AlignActionStyle style)
        {
            DesignElement current = myDocument.CurrentElement;
            myDocument.UndoList.BeginLog();
            foreach (DesignElement e in myDocument.Selection)
            {
                if (e == current)
                    continue;
                Rectangle oldBounds = e.Bounds, newBounds = oldBounds;
                if (style == AlignActionStyle.HoldHeight)
                    newBounds.Height = current.Height;
                else
                    newBounds.Width = current.Width;
                myDocument.SetBounds(e, newBounds);
                myDocument.UndoList.Add(() => myDocument.SetBounds(e, oldBounds), () => myDocument.SetBounds(e, newBounds));
                myDocument.Modified = true;
            }
            myDocument.UndoList.EndLog();
            myDocument.UpdateView();
        }
    }
}
