// Replacement for the maker's design library, which cannot be had: written from the callers in src/.
// The design panel that paints a document and edits it with the mouse.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XDesignerDom;

namespace XDesigner.Designer
{
    public class DesignEditControl : UserControl
    {
        private DesignDocument myDocument;
        private float fltXZoomRate = 1;
        private float fltYZoomRate = 1;
        private bool bolMouseDown;
        private Point myDownPoint;
        private Point myMovePoint;
        private Point myScrollStart;
        private Point myScrollPosition;
        private DesignElementList myMoving;
        private Rectangle[] myOldBounds;
        private TextBox myLabelEditor;
        private DesignElement myLabelElement;
        private DesignElement myFlashElement;
        private int intFlashCount;
        private Timer myFlashTimer;

        public DesignEditControl()
        {
            DoubleBuffered = true;
        }

        /// <summary>The document's events, raised again with this control as the sender.</summary>
        public event DesignerEventHandler DesignerEvent;

        public DesignElement CurrentElement { get; set; }
        public new Cursor DefaultCursor { get; set; }
        public GraphicsUnit GraphicsUnit { get; set; }
        public bool Modified { get; set; }
        public object ScaleViewer { get; set; }
        public bool ScrollFlag { get; set; }
        public Size ViewAutoScrollMinSize { get; set; }
        public Point ViewAutoScrollPosition { get; set; }
        public Rectangle ViewBounds { get; set; }
        /// <summary>True: a drag scrolls the view.</summary>
        public bool MouseDragScroll { get; set; }
        /// <summary>True: a double click edits the label in place.</summary>
        public bool LabelEditable { get; set; }

        public DesignDocument Document
        {
            get { return myDocument; }
            set
            {
                if (myDocument != null)
                {
                    myDocument.DesignerEvent -= OnDocumentEvent;
                    myDocument.BindControl = null;
                }
                myDocument = value;
                if (value != null)
                {
                    value.DesignerEvent += OnDocumentEvent;
                    value.BindControl = this;
                    value.fltScaleRate = fltXZoomRate;
                }
                RefreshView();
            }
        }

        private void OnDocumentEvent(object sender, DesignerEventArgs args)
        {
            if (DesignerEvent != null)
                DesignerEvent(this, args);
        }

        public float XZoomRate
        {
            get { return fltXZoomRate; }
            set
            {
                fltXZoomRate = value;
                if (myDocument != null)
                    myDocument.fltScaleRate = value;
                RefreshView();
            }
        }

        public float YZoomRate
        {
            get { return fltYZoomRate; }
            set
            {
                fltYZoomRate = value;
                RefreshView();
            }
        }

        public void Zoom(float rate)
        {
            XZoomRate *= rate;
            YZoomRate *= rate;
        }

        public void RefreshView()
        {
            if (myDocument != null)
                AutoScrollMinSize = new Size((int)(myDocument.Width * fltXZoomRate), (int)(myDocument.Height * fltYZoomRate));
            Invalidate();
        }

        private Point ToDocument(Point p)
        {
            return new Point((int)((p.X - AutoScrollPosition.X) / fltXZoomRate), (int)((p.Y - AutoScrollPosition.Y) / fltYZoomRate));
        }

        private static Rectangle Normalize(Point a, Point b)
        {
            return Rectangle.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        }

        /// <summary>The innermost element under the point, the topmost first; a link within 3 units of its line.</summary>
        private static DesignElement HitTest(DesignElement parent, Point p)
        {
            for (int i = parent.Items.Count - 1; i >= 0; i--)
            {
                DesignElement e = parent.Items[i];
                DesignLinkElement link = e as DesignLinkElement;
                if (link != null ? Distance(link, p) <= 3 : e.AbsBounds.Contains(p))
                    return HitTest(e, p) ?? e;
            }
            return null;
        }

        private static double Distance(DesignLinkElement link, Point p)
        {
            double dx = link.X2 - link.X1, dy = link.Y2 - link.Y1, length = dx * dx + dy * dy;
            double t = length == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - link.X1) * dx + (p.Y - link.Y1) * dy) / length));
            return Math.Sqrt(Math.Pow(link.X1 + t * dx - p.X, 2) + Math.Pow(link.Y1 + t * dy - p.Y, 2));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (myDocument == null)
                return;
            Graphics g = e.Graphics;
            g.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            g.ScaleTransform(fltXZoomRate, fltYZoomRate);
            myDocument.RefreshView(new DesignPaintEventArgs(g, myDocument.AbsBounds));
            if (myFlashElement != null && intFlashCount % 2 == 1)
                using (SolidBrush b = new SolidBrush(Color.FromArgb(128, SystemColors.Highlight)))
                    g.FillRectangle(b, myFlashElement.AbsBounds);
            if (bolMouseDown && myDocument.CreatingTag != null && !MouseDragScroll)
            {
                if (myDocument.CreatingLink)
                    g.DrawLine(Pens.Black, myDownPoint, myMovePoint);
                else
                    g.DrawRectangle(Pens.Black, Normalize(myDownPoint, myMovePoint));
            }
        }

        /// <summary>Selects the element under the mouse (Ctrl adds to a multi-selection) and starts a move.</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (myDocument == null || e.Button != MouseButtons.Left)
                return;
            CancelLabelEdit();
            bolMouseDown = true;
            myDownPoint = myMovePoint = ToDocument(e.Location);
            myScrollStart = e.Location;
            myScrollPosition = new Point(-AutoScrollPosition.X, -AutoScrollPosition.Y);
            if (MouseDragScroll || myDocument.CreatingTag != null)
                return;
            DesignElement hit = HitTest(myDocument, myDownPoint) ?? myDocument;
            if (hit.Parent != null && !hit.bolSelected && ((ModifierKeys & Keys.Control) == 0 || !hit.Parent.MultiSelect))
                hit.Parent.ClearSelection();
            myDocument.SetCurrentElement(hit);
            myMoving = hit.Parent == null || hit.Parent.LockContent || hit is DesignLinkElement ? null : myDocument.Selection;
            myOldBounds = myMoving == null ? null : myMoving.Select(m => m.Bounds).ToArray();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!bolMouseDown)
                return;
            if (MouseDragScroll)
            {
                AutoScrollPosition = new Point(myScrollPosition.X - e.X + myScrollStart.X, myScrollPosition.Y - e.Y + myScrollStart.Y);
                return;
            }
            myMovePoint = ToDocument(e.Location);
            for (int i = 0; myMoving != null && i < myMoving.Count; i++)
            {
                Rectangle r = myOldBounds[i];
                r.Offset(myMovePoint.X - myDownPoint.X, myMovePoint.Y - myDownPoint.Y);
                myDocument.SetBounds(myMoving[i], r);
            }
            Invalidate();
        }

        /// <summary>
        /// Ends a move with one undo step and ElementPropChanged (Left and Top changed), or creates the
        /// element that BeginCreateElement asked for.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!bolMouseDown)
                return;
            bolMouseDown = false;
            if (myDocument.CreatingTag != null && !MouseDragScroll)
                CreateElement();
            else if (myMoving != null && myMovePoint != myDownPoint)
            {
                UndoList undo = myDocument.UndoList;
                undo.BeginLog();
                for (int i = 0; i < myMoving.Count; i++)
                {
                    DesignElement moved = myMoving[i];
                    Rectangle oldBounds = myOldBounds[i], newBounds = moved.Bounds;
                    undo.Add(() => myDocument.SetBounds(moved, oldBounds), () => myDocument.SetBounds(moved, newBounds));
                }
                undo.EndLog();
                myDocument.Modified = true;
                myDocument.OnDesignerEvent(DesignerEventStyles.ElementPropChanged, myDocument.CurrentElement);
            }
            myMoving = null;
            Invalidate();
        }

        /// <summary>
        /// A link goes from the element where the drag began to the one where it ended; any other
        /// element goes, with the dragged rectangle as its bounds, into the innermost container there
        /// that CanContainsElement allows.
        /// </summary>
        private void CreateElement()
        {
            DesignDocument doc = myDocument;
            DesignElement element = DesignSerializationInfoList.Instance.CreateElement(doc.CreatingTag);
            DesignElement start = HitTest(doc, myDownPoint), end = HitTest(doc, myMovePoint);
            DesignElementContainer container = doc.CreatingContainer;
            DesignLinkElement link = element as DesignLinkElement;
            if (doc.CreatingLink)
            {
                if (link == null || start == null || end == null || start == end)
                    return;
                link.Element1 = start;
                link.Element2 = end;
                link.AX1 = myDownPoint.X - start.AbsBounds.X;
                link.AY1 = myDownPoint.Y - start.AbsBounds.Y;
                link.AX2 = myMovePoint.X - end.AbsBounds.X;
                link.AY2 = myMovePoint.Y - end.AbsBounds.Y;
            }
            else if (element != null)
            {
                container = (start as DesignElementContainer) ?? (start == null ? doc : start.Parent);
                while (container != null && !doc.CanContainsElement(container, element.GetType()))
                    container = container.Parent;
                if (container == null)
                    return;
                Rectangle r = Normalize(myDownPoint, myMovePoint);
                Point origin = container.ClientOrigin;
                element.Left = r.X - origin.X;
                element.Top = r.Y - origin.Y;
                if (r.Width > 10 && r.Height > 10)
                {
                    element.Width = r.Width;
                    element.Height = r.Height;
                }
            }
            if (element == null)
                return;
            element.SetOwner(doc);
            element.InitDesignProperty();
            (container ?? doc).Add(element);
            if (link != null)
                link.RefreshBounds();
            element.RefreshSize();
            doc.UndoList.BeginLog();
            doc.UndoList.AddInsert(element);
            doc.UndoList.EndLog();
            doc.Modified = true;
            CancelCreateElement();
            doc.OnDesignerEvent(DesignerEventStyles.CreateElement, element);
            doc.SetCurrentElement(element);
            doc.OnDesignerEvent(DesignerEventStyles.ResetAction, element);
        }

        public void CancelCreateElement()
        {
            if (myDocument != null)
                myDocument.BeginCreateElement(null);
        }

        /// <summary>Edits the current element's label in place: Enter commits with undo, Esc cancels.</summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            myLabelElement = myDocument == null ? null : myDocument.CurrentElement;
            if (!LabelEditable || myLabelElement == null || myLabelElement.Parent == null)
                return;
            CancelLabelEdit();
            Rectangle r = myLabelElement.AbsBounds;
            myLabelEditor = new TextBox();
            myLabelEditor.Bounds = new Rectangle((int)(r.X * fltXZoomRate) + AutoScrollPosition.X, (int)(r.Y * fltYZoomRate) + AutoScrollPosition.Y, Math.Max((int)(r.Width * fltXZoomRate), 80), 20);
            myLabelEditor.Text = myLabelElement.LabelValue;
            myLabelEditor.KeyDown += LabelEditor_KeyDown;
            Controls.Add(myLabelEditor);
            myLabelEditor.Focus();
            myLabelEditor.SelectAll();
        }

        private void LabelEditor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                bool commit = e.KeyCode == Keys.Enter;
                BeginInvoke((Action)(() => EndLabelEdit(commit)));
            }
        }

        private void EndLabelEdit(bool commit)
        {
            if (myLabelEditor == null)
                return;
            DesignElement element = myLabelElement;
            string oldValue = element.LabelValue, newValue = myLabelEditor.Text;
            CancelLabelEdit();
            if (!commit || oldValue == newValue)
                return;
            element.LabelValue = newValue;
            myDocument.UndoList.BeginLog();
            myDocument.UndoList.Add(() => element.LabelValue = oldValue, () => element.LabelValue = newValue);
            myDocument.UndoList.EndLog();
            myDocument.Modified = true;
            myDocument.OnDesignerEvent(DesignerEventStyles.ElementPropChanged, element);
            Invalidate();
        }

        public void CancelLabelEdit()
        {
            if (myLabelEditor == null)
                return;
            Controls.Remove(myLabelEditor);
            myLabelEditor.Dispose();
            myLabelEditor = null;
            Focus();
        }

        /// <summary>Blinks the element a few times.</summary>
        public void FlashElement(DesignElement element)
        {
            if (myFlashTimer == null)
            {
                myFlashTimer = new Timer { Interval = 150 };
                myFlashTimer.Tick += (sender, args) =>
                {
                    if (--intFlashCount <= 0)
                        myFlashTimer.Stop();
                    Invalidate();
                };
            }
            myFlashElement = element;
            intFlashCount = 6;
            element.ScrollToView();
            myFlashTimer.Start();
            Invalidate();
        }
    }
}
