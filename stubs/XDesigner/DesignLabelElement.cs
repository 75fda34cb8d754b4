// Replacement for the maker's design library, which cannot be had: written from the callers in src/.
// A row of text with an icon, and a line between two elements.
using System;
using System.Drawing;

namespace XDesignerDom
{
    public class DesignImage
    {
        public Image Image { get; set; }
    }

    public class DesignLabelElement : DesignElement
    {
        protected bool bolMultiline = true;
        protected StringAlignment intAlign = StringAlignment.Center;
        protected Color intTextColor = SystemColors.WindowText;

        public virtual Color TextColor { get { return intTextColor; } set { intTextColor = value; } }
        public DesignImage IconImage { get; } = new DesignImage();

        /// <summary>True while a link that ends on this element is the current element.</summary>
        public bool LinkHightlight
        {
            get
            {
                DesignLinkElement link = myOwnerDocument == null ? null : myOwnerDocument.CurrentElement as DesignLinkElement;
                return link != null && (link.Element1 == this || link.Element2 == this);
            }
        }

        protected override void DrawContent(DesignPaintEventArgs e)
        {
            Rectangle r = e.ViewBounds;
            int x = r.X;
            if (IconImage.Image != null)
            {
                e.Graphics.DrawImage(IconImage.Image, x + 2, r.Y + (r.Height - 16) / 2, 16, 16);
                x += 20;
            }
            using (SolidBrush b = new SolidBrush(TextColor))
            using (StringFormat f = new StringFormat { Alignment = intAlign, LineAlignment = StringAlignment.Center })
            {
                if (!bolMultiline)
                    f.FormatFlags = StringFormatFlags.NoWrap;
                e.Graphics.DrawString(Text, Font, b, new RectangleF(x, r.Y, r.Right - x, r.Height), f);
            }
        }
    }

    /// <summary>
    /// A line from Element1 to Element2. X1,Y1 and X2,Y2 are the ends in document units, AX/AY each
    /// end's offset inside its element, SourceIndex each end element's index in the document.
    /// </summary>
    public class DesignLinkElement : DesignElement
    {
        private int intSourceIndex1 = -1;
        private int intSourceIndex2 = -1;

        public DesignElement Element1 { get; set; }
        public DesignElement Element2 { get; set; }
        public int X1 { get; set; }
        public int Y1 { get; set; }
        public int X2 { get; set; }
        public int Y2 { get; set; }
        public int AX1 { get; set; }
        public int AY1 { get; set; }
        public int AX2 { get; set; }
        public int AY2 { get; set; }
        public Color Color { get; set; } = Color.Black;
        public int SourceIndex1 { get { return IndexOf(Element1, intSourceIndex1); } set { intSourceIndex1 = value; } }
        public int SourceIndex2 { get { return IndexOf(Element2, intSourceIndex2); } set { intSourceIndex2 = value; } }

        private int IndexOf(DesignElement e, int stored)
        {
            return e == null || myOwnerDocument == null ? stored : myOwnerDocument.AllElements.IndexOf(e);
        }

        /// <summary>Finds the ends again by SourceIndex in the given list of the document's elements.</summary>
        internal void FindEnds(DesignElementList all)
        {
            if (Element1 == null && intSourceIndex1 >= 0 && intSourceIndex1 < all.Count)
                Element1 = all[intSourceIndex1];
            if (Element2 == null && intSourceIndex2 >= 0 && intSourceIndex2 < all.Count)
                Element2 = all[intSourceIndex2];
        }

        /// <summary>The ends and bounds from the elements' current places.</summary>
        public void RefreshBounds()
        {
            if (Element1 != null)
            {
                Rectangle r = Element1.AbsBounds;
                X1 = r.X + AX1;
                Y1 = r.Y + AY1;
            }
            if (Element2 != null)
            {
                Rectangle r = Element2.AbsBounds;
                X2 = r.X + AX2;
                Y2 = r.Y + AY2;
            }
            myBounds = Rectangle.FromLTRB(Math.Min(X1, X2), Math.Min(Y1, Y2), Math.Max(X1, X2) + 1, Math.Max(Y1, Y2) + 1);
        }

        protected override void DrawContent(DesignPaintEventArgs e)
        {
            using (Pen p = new Pen(Color, IsCurrent ? 3 : 1))
                e.Graphics.DrawLine(p, X1, Y1, X2, Y2);
        }
    }
}
