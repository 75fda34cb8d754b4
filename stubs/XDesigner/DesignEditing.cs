// Replacement for the maker's design library, which cannot be had: written from the callers in src/.
// Undo steps, designer events and the image of an element.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace XDesignerDom
{
    public enum DesignerEventStyles
    {
        SelectChanged,
        RefreshView,
        ResetAction,
        CreateElement,
        ElementPropChanged,
        RemoveElement
    }

    public class DesignerEventArgs : EventArgs
    {
        public DesignerEventArgs(DesignerEventStyles style, DesignElement element, DesignDocument document)
        {
            Style = style;
            Element = element;
            Document = document;
        }
        public DesignerEventStyles Style { get; }
        public DesignElement Element { get; }
        public DesignDocument Document { get; }
    }

    public delegate void DesignerEventHandler(object sender, DesignerEventArgs args);

    /// <summary>One step per BeginLog..EndLog; each step undoes its actions in reverse order.</summary>
    public class UndoList
    {
        private readonly DesignDocument myDocument;
        private readonly List<List<Action[]>> mySteps = new List<List<Action[]>>();
        private List<Action[]> myLog;
        private int intPosition;

        internal UndoList(DesignDocument document) { myDocument = document; }

        public bool CanUndo { get { return intPosition > 0; } }
        public bool CanRedo { get { return intPosition < mySteps.Count; } }

        public void BeginLog() { myLog = new List<Action[]>(); }

        internal void Add(Action undo, Action redo)
        {
            if (myLog != null)
                myLog.Add(new[] { undo, redo });
        }

        /// <summary>Logs that the element was inserted where it now stands.</summary>
        public void AddInsert(DesignElement element)
        {
            DesignElementContainer parent = element.Parent;
            int index = parent.Items.IndexOf(element);
            Add(() => myDocument.Detach(element), () => parent.InsertElement(element, index));
        }

        public void EndLog()
        {
            if (myLog != null && myLog.Count > 0)
            {
                mySteps.RemoveRange(intPosition, mySteps.Count - intPosition);
                mySteps.Add(myLog);
                intPosition++;
            }
            myLog = null;
        }

        public void Undo()
        {
            if (!CanUndo)
                return;
            List<Action[]> step = mySteps[--intPosition];
            for (int i = step.Count - 1; i >= 0; i--)
                step[i][0]();
            myDocument.AfterChange();
        }

        public void Redo()
        {
            if (!CanRedo)
                return;
            foreach (Action[] action in mySteps[intPosition++])
                action[1]();
            myDocument.AfterChange();
        }

        public void Clear()
        {
            mySteps.Clear();
            intPosition = 0;
            myLog = null;
        }
    }

    /// <summary>A bitmap of an element and all it holds, painted by the same code as the view.</summary>
    public class ElementImageBuilder
    {
        private readonly DesignElement myElement;

        public ElementImageBuilder(DesignElement element) { myElement = element; }

        public Bitmap CreateBMP(float scale, int margin, bool transparent)
        {
            Rectangle r = myElement.AbsBounds;
            Bitmap bmp = new Bitmap((int)Math.Ceiling(r.Width * scale) + margin * 2, (int)Math.Ceiling(r.Height * scale) + margin * 2);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                if (!transparent)
                    g.Clear(Color.White);
                g.TranslateTransform(margin, margin);
                g.ScaleTransform(scale, scale);
                g.TranslateTransform(-r.X, -r.Y);
                myElement.RefreshView(new DesignPaintEventArgs(g, r));
            }
            return bmp;
        }
    }
}
