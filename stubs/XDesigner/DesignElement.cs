// Replacement for the maker's design library, which cannot be had: written from the callers in src/.
// The base element: identity, place, painting and the XML form of its DesignProperty values.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace XDesignerDom
{
    public class DesignElementList : List<DesignElement>
    {
    }

    /// <summary>What an element paints with: ViewBounds is its rectangle in document units.</summary>
    public class DesignPaintEventArgs
    {
        public DesignPaintEventArgs(Graphics g, Rectangle viewBounds)
        {
            Graphics = g;
            ViewBounds = viewBounds;
        }
        public Graphics Graphics { get; }
        public Rectangle ViewBounds { get; }
        public void FillDrawRects(Brush brush, Rectangle rect) { Graphics.FillRectangle(brush, rect); }
    }

    public class DesignElement
    {
        protected string strID;
        protected string strText;
        protected DesignDocument myOwnerDocument;
        protected DesignElementContainer myParent;
        /// <summary>Relative to the parent's client area.</summary>
        protected Rectangle myBounds;
        private Font myFont;
        internal bool bolSelected;

        /// <summary>Gives every DesignProperty its declared default.</summary>
        public DesignElement()
        {
            foreach (DesignPropertyAttribute a in DesignSerializationInfoList.GetProperties(GetType()))
                if (a.HasDefault)
                {
                    PropertyInfo p = GetType().GetProperty(a.Name);
                    p.SetValue(this, DesignSerializationInfoList.DefaultOf(a, p.PropertyType), null);
                }
        }

        /// <summary>Called when the user creates the element, before it is added.</summary>
        public virtual bool InitDesignProperty() { return true; }

        public string ID { get { return strID; } set { strID = value; } }
        public virtual string Text { get { return strText; } set { strText = value; } }
        public virtual string LabelText { get { return Text ?? ID; } }
        /// <summary>What the inline label editor shows and sets.</summary>
        protected virtual string EditLabelValue { get { return Text; } set { Text = value; } }
        internal string LabelValue { get { return EditLabelValue; } set { EditLabelValue = value; } }
        public string TagName { get { return DesignSerializationInfoList.GetTagName(GetType()); } }
        public DesignDocument OwnerDocument { get { return myOwnerDocument; } }
        public DesignElementContainer Parent { get { return myParent; } }
        public virtual DesignElementList Items { get { return new DesignElementList(); } }
        public Rectangle Bounds { get { return myBounds; } set { myBounds = value; } }
        public int Left { get { return myBounds.X; } set { myBounds.X = value; } }
        public int Top { get { return myBounds.Y; } set { myBounds.Y = value; } }
        public int Width { get { return myBounds.Width; } set { myBounds.Width = value; } }
        public int Height { get { return myBounds.Height; } set { myBounds.Height = value; } }
        public Font Font { get { return myFont ?? Control.DefaultFont; } set { myFont = value; } }
        /// <summary>Empty (the default) paints no background.</summary>
        public Color BackColor { get; set; }
        public bool IsCurrent { get { return myOwnerDocument != null && myOwnerDocument.CurrentElement == this; } }

        /// <summary>The bounds in document units.</summary>
        internal Rectangle AbsBounds
        {
            get
            {
                if (myParent == null)
                    return new Rectangle(Point.Empty, myBounds.Size);
                Point p = myParent.ClientOrigin;
                return new Rectangle(p.X + myBounds.X, p.Y + myBounds.Y, myBounds.Width, myBounds.Height);
            }
        }

        internal void SetOwner(DesignDocument doc)
        {
            myOwnerDocument = doc;
            foreach (DesignElement e in Items)
                e.SetOwner(doc);
        }

        internal void SetParent(DesignElementContainer parent) { myParent = parent; }

        public bool EqualsOrContains(DesignElement e)
        {
            for (; e != null; e = e.myParent)
                if (e == this)
                    return true;
            return false;
        }

        public virtual bool RefreshSize() { return false; }

        public void Invalidate()
        {
            if (myOwnerDocument != null)
                myOwnerDocument.UpdateView();
        }

        /// <summary>Scrolls the bound control to the element when no part of it is in sight.</summary>
        public void ScrollToView()
        {
            ScrollableControl c = myOwnerDocument == null ? null : myOwnerDocument.BindControl as ScrollableControl;
            if (c == null)
                return;
            float rate = myOwnerDocument.RuntimeScaleRate;
            Rectangle r = AbsBounds;
            Rectangle view = new Rectangle(-c.AutoScrollPosition.X, -c.AutoScrollPosition.Y, c.ClientSize.Width, c.ClientSize.Height);
            Rectangle shown = new Rectangle((int)(r.X * rate), (int)(r.Y * rate), (int)(r.Width * rate), (int)(r.Height * rate));
            if (!view.IntersectsWith(shown))
                c.AutoScrollPosition = new Point(shown.X - 10, shown.Y - 10);
        }

        /// <summary>Paints the background, the content and, in design mode, the selection marks.</summary>
        public virtual bool RefreshView(DesignPaintEventArgs e)
        {
            if (BackColor.A > 0)
                using (SolidBrush b = new SolidBrush(BackColor))
                    e.FillDrawRects(b, e.ViewBounds);
            DrawContent(e);
            if ((IsCurrent || bolSelected) && myParent != null && myOwnerDocument.DesignMode)
            {
                Rectangle r = e.ViewBounds;
                e.Graphics.DrawRectangle(Pens.Blue, r.X, r.Y, r.Width - 1, r.Height - 1);
                foreach (Point p in new[] { r.Location, new Point(r.Right - 5, r.Y), new Point(r.X, r.Bottom - 5), new Point(r.Right - 5, r.Bottom - 5) })
                    e.Graphics.FillRectangle(IsCurrent ? Brushes.Blue : Brushes.White, p.X, p.Y, 5, 5);
            }
            return true;
        }

        protected virtual void DrawContent(DesignPaintEventArgs e)
        {
        }

        /// <summary>
        /// Writes the DesignProperty values as attributes and the children as child elements named
        /// by tag. Values equal to their default are left out while CompressXMLProperty is true.
        /// </summary>
        public virtual void ToXML(XmlElement element)
        {
            bool compress = myOwnerDocument == null || myOwnerDocument.CompressXMLProperty;
            foreach (DesignPropertyAttribute a in DesignSerializationInfoList.GetProperties(GetType()))
            {
                PropertyInfo p = GetType().GetProperty(a.Name);
                object v = p.GetValue(this, null);
                if (v == null)
                    continue;
                string text = DesignSerializationInfoList.ToText(v);
                if (compress && a.HasDefault && text == DesignSerializationInfoList.ToText(DesignSerializationInfoList.DefaultOf(a, p.PropertyType)))
                    continue;
                element.SetAttribute(a.Name, text);
            }
            foreach (DesignElement child in Items)
            {
                XmlElement el = element.OwnerDocument.CreateElement(child.TagName);
                element.AppendChild(el);
                child.ToXML(el);
            }
        }

        /// <summary>
        /// Reads what ToXML wrote: a missing attribute gives the property its default, or its empty
        /// value when it declares none. Children whose tag is not registered are skipped.
        /// </summary>
        public virtual void FromXML(XmlElement element)
        {
            foreach (DesignPropertyAttribute a in DesignSerializationInfoList.GetProperties(GetType()))
            {
                PropertyInfo p = GetType().GetProperty(a.Name);
                if (element.HasAttribute(a.Name))
                    p.SetValue(this, DesignSerializationInfoList.FromText(element.GetAttribute(a.Name), p.PropertyType), null);
                else if (a.HasDefault)
                    p.SetValue(this, DesignSerializationInfoList.DefaultOf(a, p.PropertyType), null);
                else
                    p.SetValue(this, p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null, null);
            }
            DesignElementContainer container = this as DesignElementContainer;
            if (container == null)
                return;
            foreach (XmlNode node in element.ChildNodes)
            {
                DesignElement child = node is XmlElement ? DesignSerializationInfoList.Instance.CreateElement(node.Name) : null;
                if (child == null)
                    continue;
                child.myOwnerDocument = myOwnerDocument;
                child.myParent = container;
                child.FromXML((XmlElement)node);
                container.Add(child);
            }
        }
    }
}
