// Replacement for the maker's design library, which cannot be had: written from the callers in src/.
// The root of the element tree: the current element, images, the bound control and the XML file.
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;

namespace XDesignerDom
{
    public class DesignDocument : DesignElementContainer, ISerializable
    {
        private DesignElement myCurrentElement;

        public DesignDocument()
        {
            myOwnerDocument = this;
            myCurrentElement = this;
        }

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
        internal DesignElementList AllElements
        {
            get
            {
                DesignElementList list = new DesignElementList();
                AddAll(this, list);
                return list;
            }
        }

        private static void AddAll(DesignElement e, DesignElementList list)
        {
            foreach (DesignElement child in e.Items)
            {
                list.Add(child);
                AddAll(child, list);
            }
        }

        public void SetCurrentElement(DesignElement element)
        {
            myCurrentElement = element;
            if (element != null)
                element.bolSelected = true;
        }

        public void Clear()
        {
            myItems.Clear();
            myCurrentElement = this;
            FileName = null;
            Modified = false;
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
