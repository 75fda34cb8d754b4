// Replacement for the maker's design library, which cannot be had: written from the callers in src/.
// Elements that hold others, and the caption container that draws a title bar above its client area.
using System;
using System.Drawing;
using System.Linq;

namespace XDesignerDom
{
    public class DesignElementContainer : DesignElement
    {
        protected DesignElementList myItems = new DesignElementList();
        protected bool bolMultiSelect = true;

        public override DesignElementList Items { get { return myItems; } }
        internal bool MultiSelect { get { return bolMultiSelect; } }
        /// <summary>True: the children cannot be dragged.</summary>
        public virtual bool LockContent { get; set; }
        internal virtual int CaptionHeight { get { return 0; } }
        public int ClientWidth { get { return myBounds.Width; } }
        public int ClientHeight { get { return myBounds.Height - CaptionHeight; } }

        internal Point ClientOrigin
        {
            get
            {
                Rectangle r = AbsBounds;
                return new Point(r.X, r.Y + CaptionHeight);
            }
        }

        public virtual void Add(DesignElement element)
        {
            element.SetParent(this);
            element.SetOwner(myOwnerDocument);
            myItems.Add(element);
        }

        public virtual void Remove(DesignElement element)
        {
            myItems.Remove(element);
            element.bolSelected = false;
        }

        /// <summary>Adds the element back at the index it had, as an undo does.</summary>
        internal void InsertElement(DesignElement element, int index)
        {
            Add(element);
            myItems.Remove(element);
            myItems.Insert(Math.Min(index, myItems.Count), element);
            ExecuteLayout();
        }

        public virtual void ExecuteLayout()
        {
        }

        /// <summary>Runs the layout, repaints and tells the document that the element moved or resized.</summary>
        public void Resize()
        {
            ExecuteLayout();
            Invalidate();
            if (myOwnerDocument != null)
                myOwnerDocument.ElementLocationChange(this);
        }

        public void ClearSelection()
        {
            foreach (DesignElement e in myItems)
                e.bolSelected = false;
        }

        /// <summary>Orders the children by Text, or by ID.</summary>
        public void SortChild(bool ascending, bool byID)
        {
            Func<DesignElement, string> key = e => byID ? e.ID : e.Text;
            DesignElement[] list = (ascending ? myItems.OrderBy(key, StringComparer.CurrentCulture)
                : myItems.OrderByDescending(key, StringComparer.CurrentCulture)).ToArray();
            myItems.Clear();
            myItems.AddRange(list);
        }

        public void SetClientSize(int width, int height)
        {
            myBounds.Width = width;
            myBounds.Height = height + CaptionHeight;
        }

        /// <summary>The union of the children, in client coordinates; links only when asked for.</summary>
        public Rectangle GetContentBounds(bool includeLinks)
        {
            Rectangle r = Rectangle.Empty;
            foreach (DesignElement e in myItems)
                if (includeLinks || !(e is DesignLinkElement))
                    r = r.IsEmpty ? e.Bounds : Rectangle.Union(r, e.Bounds);
            return r;
        }

        /// <summary>Moves the children so that their union starts at margin, and fits the client area to it plus margin.</summary>
        public void CompressClientSize(int margin)
        {
            Rectangle r = GetContentBounds(true);
            if (myItems.Count == 0)
                return;
            foreach (DesignElement e in myItems)
                e.Bounds = new Rectangle(e.Left - r.X + margin, e.Top - r.Y + margin, e.Width, e.Height);
            SetClientSize(r.Width + margin * 2, r.Height + margin * 2);
        }

        /// <summary>
        /// Places in rows, below the children that have a place already, only the children that have
        /// none yet (left and top both 0), as after a database import.
        /// </summary>
        public void InitChildLocation(int left, int top, int xSpace, int ySpace, int maxWidth)
        {
            Rectangle placed = Rectangle.Empty;
            foreach (DesignElement e in myItems)
                if (e.Left != 0 || e.Top != 0)
                    placed = placed.IsEmpty ? e.Bounds : Rectangle.Union(placed, e.Bounds);
            int x = left, y = placed.IsEmpty ? top : Math.Max(top, placed.Bottom + ySpace), rowHeight = 0;
            foreach (DesignElement e in myItems)
            {
                if (e.Left != 0 || e.Top != 0 || e is DesignLinkElement)
                    continue;
                if (x > left && x + e.Width > maxWidth)
                {
                    x = left;
                    y += rowHeight + ySpace;
                    rowHeight = 0;
                }
                e.Left = x;
                e.Top = y;
                x += e.Width + xSpace;
                rowHeight = Math.Max(rowHeight, e.Height);
            }
        }

        /// <summary>Paints the children.</summary>
        protected override void DrawContent(DesignPaintEventArgs e)
        {
            foreach (DesignElement child in myItems.ToArray())
                child.RefreshView(new DesignPaintEventArgs(e.Graphics, child.AbsBounds));
        }
    }

    /// <summary>A container with a caption bar (icon and text) above its client area.</summary>
    public class DesignCaptionContainer : DesignElementContainer
    {
        protected Color intCaptionBackColor = SystemColors.Control;
        protected Color intCaptionColor = SystemColors.WindowText;

        public Color CaptionBackColor { get { return intCaptionBackColor; } set { intCaptionBackColor = value; } }
        public Color CaptionColor { get { return intCaptionColor; } set { intCaptionColor = value; } }
        public StringAlignment CaptionAlign { get; set; }
        public Image Icon { get; set; }
        internal override int CaptionHeight { get { return Math.Max(Font.Height, 16) + 4; } }

        protected override void DrawContent(DesignPaintEventArgs e)
        {
            Rectangle r = new Rectangle(e.ViewBounds.X, e.ViewBounds.Y, e.ViewBounds.Width, CaptionHeight);
            using (SolidBrush b = new SolidBrush(intCaptionBackColor))
                e.FillDrawRects(b, r);
            int x = r.X + 2;
            if (Icon != null)
            {
                e.Graphics.DrawImage(Icon, x, r.Y + (r.Height - 16) / 2, 16, 16);
                x += 18;
            }
            using (SolidBrush b = new SolidBrush(intCaptionColor))
            using (StringFormat f = new StringFormat(StringFormatFlags.NoWrap) { Alignment = CaptionAlign, LineAlignment = StringAlignment.Center })
                e.Graphics.DrawString(Text, Font, b, new RectangleF(x, r.Y, r.Right - x, r.Height), f);
            e.Graphics.DrawRectangle(Pens.Gray, e.ViewBounds.X, e.ViewBounds.Y, e.ViewBounds.Width - 1, e.ViewBounds.Height - 1);
            base.DrawContent(e);
        }
    }
}
