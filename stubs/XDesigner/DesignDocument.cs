// Replacement for the maker's design library, which cannot be had: written from the callers in src/.
// The root of the element tree: the current element, images, the bound control and the XML file.
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;

namespace XDesignerDom
{
    public class DesignDocument : DesignElementContainer, ISerializable
    {
        private DesignElement myCurrentElement;

        private static string strClipboard;

        public DesignDocument()
        {
            myOwnerDocument = this;
            myCurrentElement = this;
            UndoList = new UndoList(this);
        }

        public event DesignerEventHandler DesignerEvent;
        public UndoList UndoList { get; }

        public string Name { get; set; }
        public string Title { get; set; }
        public string Desc { get; set; }
        public string FileName { get; set; }
        public bool Modified { get; set; }
        public bool Loading { get; set; }
        public bool DesignMode { get; set; } = true;
        public bool CompressXMLProperty { get; set; } = true;
        public XDesignerGUI.XImageList ImageList { get; set; }
        /// <summary>The control that shows the document.</summary>
        public Control BindControl { get; set; }
        /// <summary>The bound control's zoom; 1 without one.</summary>
        public float RuntimeScaleRate { get { return BindControl == null ? 1 : fltScaleRate; } }
        internal float fltScaleRate = 1;
        public override string Text { get { return Title; } set { Title = value; } }
        public DesignElement CurrentElement { get { return myCurrentElement; } }

        /// <summary>Every element below the document, depth first.</summary>
        internal DesignElementList AllElements { get { return AllOf(this); } }

        private static DesignElementList AllOf(DesignElement e)
        {
            DesignElementList list = new DesignElementList();
            AddAll(e, list);
            return list;
        }

        private static void AddAll(DesignElement e, DesignElementList list)
        {
            foreach (DesignElement child in e.Items)
            {
                list.Add(child);
                AddAll(child, list);
            }
        }

        internal void OnDesignerEvent(DesignerEventStyles style, DesignElement element)
        {
            if (DesignerEvent != null)
                DesignerEvent(this, new DesignerEventArgs(style, element, this));
        }

        /// <summary>
        /// Makes the element current and selected. Selection stays among siblings: a new parent, or
        /// one that allows no multi-selection, clears the others. Raises SelectChanged on a change
        /// and repaints the bound control.
        /// </summary>
        public void SetCurrentElement(DesignElement element)
        {
            DesignElement old = myCurrentElement;
            if (old != null && old.Parent != null && (element == null || old.Parent != element.Parent || !old.Parent.MultiSelect))
                old.Parent.ClearSelection();
            myCurrentElement = element;
            if (element != null)
                element.bolSelected = true;
            if (old != element)
                OnDesignerEvent(DesignerEventStyles.SelectChanged, element);
            UpdateView();
        }

        /// <summary>The current element and its selected siblings, in their order.</summary>
        internal DesignElementList Selection
        {
            get
            {
                DesignElementList list = new DesignElementList();
                if (myCurrentElement != null && myCurrentElement.Parent != null)
                    list.AddRange(myCurrentElement.Parent.Items.Where(e => e == myCurrentElement || e.bolSelected));
                return list;
            }
        }

        public void Clear()
        {
            myItems.Clear();
            SetCurrentElement(this);
            FileName = null;
            Modified = false;
            UndoList.Clear();
        }

        /// <summary>Removes the element from its parent; a current element inside it gives way to the parent.</summary>
        internal void Detach(DesignElement element)
        {
            DesignElementContainer parent = element.Parent;
            parent.Remove(element);
            if (element.EqualsOrContains(myCurrentElement))
                SetCurrentElement(parent);
            OnDesignerEvent(DesignerEventStyles.RemoveElement, element);
        }

        /// <summary>After an undo or redo: the document is modified and every view is rebuilt.</summary>
        internal void AfterChange()
        {
            Modified = true;
            OnDesignerEvent(DesignerEventStyles.RefreshView, myCurrentElement);
        }

        public bool CanCopy { get { return Selection.Count > 0; } }
        public bool CanPaste { get { return strClipboard != null; } }

        public void Cut()
        {
            Copy();
            DeleteSelection();
        }

        /// <summary>Keeps the XML form of the selection for Paste.</summary>
        public void Copy()
        {
            if (!CanCopy)
                return;
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Clipboard"));
            foreach (DesignElement e in Selection)
            {
                XmlElement el = doc.CreateElement(e.TagName);
                doc.DocumentElement.AppendChild(el);
                e.ToXML(el);
            }
            strClipboard = doc.OuterXml;
        }

        /// <summary>
        /// Pastes each copied element into the nearest container, from the current element up, that
        /// CanContainsElement allows; an element that no container takes is left out. One undo step.
        /// </summary>
        public void Paste()
        {
            if (!CanPaste)
                return;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strClipboard);
            DesignElementList all = AllElements, pasted = new DesignElementList();
            UndoList.BeginLog();
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                DesignElement e = DesignSerializationInfoList.Instance.CreateElement(node.Name);
                DesignElementContainer target = (myCurrentElement as DesignElementContainer) ?? myCurrentElement?.Parent;
                while (e != null && target != null && !CanContainsElement(target, e.GetType()))
                    target = target.Parent;
                if (e == null || target == null)
                    continue;
                e.SetOwner(this);
                Loading = true;
                try
                {
                    e.FromXML((XmlElement)node);
                }
                finally
                {
                    Loading = false;
                }
                target.Add(e);
                if (e is DesignLinkElement)
                {
                    ((DesignLinkElement)e).FindEnds(all);
                    ((DesignLinkElement)e).RefreshBounds();
                }
                foreach (DesignElement child in new[] { e }.Concat(AllOf(e)))
                    child.RefreshSize();
                target.RefreshSize();
                UndoList.AddInsert(e);
                pasted.Add(e);
                OnDesignerEvent(DesignerEventStyles.CreateElement, e);
            }
            UndoList.EndLog();
            if (pasted.Count == 0)
                return;
            Modified = true;
            SetCurrentElement(pasted[0]);
            UpdateView();
        }

        /// <summary>Deletes the selection and the links that end on what it holds, as one undo step.</summary>
        public void DeleteSelection()
        {
            DesignElementList list = Selection;
            if (list.Count == 0)
                return;
            foreach (DesignElement e in AllElements)
            {
                DesignLinkElement link = e as DesignLinkElement;
                if (link != null && !list.Contains(link) && list.Any(s => s.EqualsOrContains(link.Element1) || s.EqualsOrContains(link.Element2)))
                    list.Add(link);
            }
            UndoList.BeginLog();
            foreach (DesignElement e in list)
            {
                DesignElementContainer parent = e.Parent;
                int index = parent.Items.IndexOf(e);
                Detach(e);
                UndoList.Add(() => parent.InsertElement(e, index), () => Detach(e));
            }
            UndoList.EndLog();
            Modified = true;
            UpdateView();
        }

        internal string CreatingTag;
        internal DesignElementContainer CreatingContainer;
        internal bool CreatingLink;

        /// <summary>The next drag on the design control creates an element of this tag.</summary>
        public void BeginCreateElement(string tagName)
        {
            BeginCreateElement(tagName, null, false);
        }

        /// <summary>With link true the element is dragged from one element to another.</summary>
        public void BeginCreateElement(string tagName, DesignElementContainer container, bool link)
        {
            CreatingTag = tagName;
            CreatingContainer = container;
            CreatingLink = link;
        }

        public void UpdateView()
        {
            if (BindControl != null)
                BindControl.Invalidate();
        }

        /// <summary>Fits the size to the content plus 20; with growOnly it never shrinks.</summary>
        public void FixBounds(bool growOnly)
        {
            Rectangle r = GetContentBounds(true);
            int w = r.Right + 20, h = r.Bottom + 20;
            Width = growOnly ? Math.Max(w, Width) : w;
            Height = growOnly ? Math.Max(h, Height) : h;
        }

        public int GetElementsCount(Type t)
        {
            return AllElements.FindAll(e => e.GetType() == t).Count;
        }

        /// <summary>The image of the type's DesignType Icon.</summary>
        public virtual int GetImageIndex(DesignElement element)
        {
            DesignTypeAttribute a = DesignSerializationInfoList.GetDesignType(element.GetType());
            return ImageList == null || a == null ? -1 : ImageList.IndexOf(a.Icon);
        }

        public virtual bool CanContainsElement(DesignElementContainer container, Type childType)
        {
            return true;
        }

        /// <summary>Places the element, as a move, a resize or their undo does.</summary>
        internal void SetBounds(DesignElement element, Rectangle bounds)
        {
            element.Bounds = bounds;
            ElementLocationChange(element);
        }

        /// <summary>Called whenever an element moves or resizes.</summary>
        public virtual void ElementLocationChange(DesignElement element)
        {
        }

        private XmlDocument ToXMLDocument()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement(TagName));
            ToXML(doc.DocumentElement);
            return doc;
        }

        public void Save(string fileName)
        {
            ToXMLDocument().Save(fileName);
            FileName = fileName;
        }

        public void Load(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            LoadXML(doc.DocumentElement);
            FileName = fileName;
        }

        private void LoadXML(XmlElement root)
        {
            Loading = true;
            try
            {
                Clear();
                FromXML(root);
                DesignElementList all = AllElements;
                foreach (DesignElement e in all)
                    if (e is DesignLinkElement)
                        ((DesignLinkElement)e).FindEnds(all);
            }
            finally
            {
                Loading = false;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("XML", ToXMLDocument().OuterXml);
        }

        /// <summary>The ISerializable counterpart of GetObjectData.</summary>
        public void InitSerialization(SerializationInfo info, StreamingContext context)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(info.GetString("XML"));
            LoadXML(doc.DocumentElement);
        }
    }
}
