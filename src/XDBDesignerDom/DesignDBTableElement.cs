/*
 * Represents a table box whose caption shows the table's name or title and whose rows are
 * DesignDBFieldElement children. RefreshPreferredWidth builds each row's text from its field's
 * name, title and type, pads the columns, measures the widest line and stores that width.
 * ExecuteLayout then stacks the rows at a fixed height and sizes the table to fit. Add, Remove and
 * field edits call the two in that order, except while the document is loading. The document's
 * display and edit-mode flags decide what the caption and rows show and what an in-place edit
 * changes.
 */
using XDesignerDom;

namespace XDBDesignerDom
{
	#region "类: DesignDBTableElement - 数据表 设计类"
    /// <summary>
    /// DesignDBTableElement - 数据表 设计类
    /// </summary>
    [DesignType("Table",Icon="table.bmp")]
    [DesignProperty("ID")]
    [DesignProperty("Name")]
    [DesignProperty("Title")]
    [DesignProperty("Remark")]
    [DesignProperty("Left")]
    [DesignProperty("Top")]
    [DesignProperty("CaptionBackColor", 0xffffffffL)]
    [DesignProperty("CaptionColor", 0xff000000L)]
    [DesignProperty("BackColor", 0xffa9d2fe)]
    public class DesignDBTableElement : XDesignerDom.DesignCaptionContainer
    {
        public DesignDBTableElement()
        {
            this.intCaptionBackColor = System.Drawing.Color.White;
            this.intCaptionColor = System.Drawing.Color.Black;
            this.BackColor = System.Drawing.Color.FromArgb(0xff,0xa9,0xd2,0xfe);
            this.bolMultiSelect = false;
        }

        private string strName = "";
        private string strTitle = "";
        private string strRemark = null;
        private object objTag = null;
        /// <summary>
        /// Holds the measured widest row or caption text plus a margin. It is 0 until first
        /// computed, and RefreshSize resets it to 0 to force a full recompute.
        /// </summary>
        private int intPreferredWidth = 0;

        public string Name
        {
            get
            {
                return this.strName;
            }
            set
            {
                this.strName = value;
            }
        }

        public string Title
        {
            get
            {
                return this.strTitle;
            }
            set
            {
                this.strTitle = value;
            }
        }

        public string Remark
        {
            get
            {
                return this.strRemark;
            }
            set
            {
                this.strRemark = value;
            }
        }

        public object Tag
        {
            get
            {
                return this.objTag;
            }
            set
            {
                this.objTag = value;
            }
        }

        public override bool InitDesignProperty()
        {
            int iCount = this.OwnerDocument.GetElementsCount( this.GetType() );
            strID = "Table" + iCount ;
            this.strName = "Table" + iCount ;
            this.strTitle = "数据表" + iCount;

            return true;
        }


        /// <summary>
        /// The caption is always derived from name and title; assignments are ignored, so a caller
        /// cannot overwrite it.
        /// </summary>
        public override string Text
        {
            get
            {
                return  this.LabelText;
            }
            set
            {
            }
        }

        public override string LabelText
        {
            get
            {
                DesignDBDocument doc = (DesignDBDocument)this.myOwnerDocument;
                return doc.GetDisplayName( this.strName,this.strTitle );
            }
        }

        protected override string EditLabelValue
        {
            get
            {
                DesignDBDocument doc = (DesignDBDocument)this.myOwnerDocument;
                if( doc.LabelEditNameMode )
                    return this.strName;
                else
                    return this.strTitle;
            }
            set
            {
                DesignDBDocument doc = (DesignDBDocument)this.myOwnerDocument;
                if( doc.LabelEditNameMode )
                    this.strName = value;
                else
                    this.strTitle = value;
            }
        }


        /// <summary>
        /// Matches Name case-insensitively, so "orderid" finds "OrderId". Returns the first match,
        /// or null when none matches.
        /// </summary>
        public DesignDBFieldElement GetField(string strName )
        {
            foreach( DesignDBFieldElement e in this.myItems)
                if( string.Compare( e.Name , strName , true ) == 0 )
                    return e;

            return null;
        }

        protected override void DrawContent(XDesignerDom.DesignPaintEventArgs e)
        {
            // At a scale below 0.3, none of the table content is drawn.
            if( this.myOwnerDocument.RuntimeScaleRate < 0.3 )
                return;

            this.strText = this.ID;
            int index = this.myOwnerDocument.GetImageIndex( this );
            if( index >= 0 )
                this.Icon = this.myOwnerDocument.ImageList[ index ];

            base.DrawContent (e);
        }


        public override void Add( XDesignerDom.DesignElement NewElement )
        {
            // The base add runs first so that RefreshPreferredWidth sees the new field. While the
            // document is loading, the relayout is skipped.
            base.Add (NewElement);
            if( !this.myOwnerDocument.Loading )
            {
                this.Invalidate();
                this.RefreshPreferredWidth();

                this.ExecuteLayout();
                this.Invalidate();
            }
        }

        public override void Remove( XDesignerDom.DesignElement myElement )
        {
            base.Remove (myElement);
            if( !this.myOwnerDocument.Loading )
            {
                this.Invalidate();

                this.RefreshPreferredWidth();

                this.ExecuteLayout();
                this.Invalidate();
            }
        }

        /// <summary>
        /// With no fields, the table only widens to the preferred width and keeps any larger width
        /// it already has; with fields, its width is set to the preferred width. In both cases the
        /// width is at least 100. Rows are stacked 20 units apart at full table width, so 4 fields
        /// give a client height of 80.
        /// </summary>
        public override void ExecuteLayout()
        {
            int itemHeight = 20;

            if( this.myItems.Count == 0 )
            {
                if( this.myBounds.Width < this.intPreferredWidth )
                    this.myBounds.Width = this.intPreferredWidth;
            }
            else
                this.myBounds.Width = this.intPreferredWidth;

            if( this.myBounds.Width < 100 )
                this.myBounds.Width = 100;

            int top = 0;
            foreach( XDesignerDom.DesignElement e in this.myItems){
                e.Left = 0;
                e.Top =top;
                e.Width = this.myBounds.Width;
                e.Height = itemHeight; 
                top += itemHeight;
            }
            this.SetClientSize( this.ClientWidth , this.myItems.Count * itemHeight );
        }

        /// <summary>
        /// Always reports true and ignores assignments, so the content lock cannot be turned off
        /// for tables.
        /// </summary>
        public override bool LockContent
        {
            get
            {
                return true;
            }
            set
            {
                return;
            }
        }


        /// <summary>
        /// Zeroing the stored width first makes RefreshPreferredWidth see a change (its result is
        /// at least 20), so every row's text is rewritten before layout, unless the document is
        /// loading.
        /// </summary>
        public override bool RefreshSize()
        {
            this.intPreferredWidth = 0;
            this.RefreshPreferredWidth();
            this.ExecuteLayout();
            return true;
        }

        internal int PreferredWidth
        {
            get
            {
                return this.intPreferredWidth;
            }
            set
            {
                this.intPreferredWidth = value;
            }
        }

        internal bool RefreshPreferredWidth()
        {
            return this.RefreshPreferredWidth( null );
        }

        /// <summary>
        /// Returns true when the width changed, which tells the caller to lay the table out again.
        /// While the document is loading, it returns true without doing any work.
        /// </summary>
        internal bool RefreshPreferredWidth( DesignDBFieldElement sender )
        {
            if( this.OwnerDocument.Loading )
                return true;

            DesignDBDocument doc = (DesignDBDocument)this.OwnerDocument;

            System.Collections.ArrayList ids = new System.Collections.ArrayList();
            System.Collections.ArrayList names = new System.Collections.ArrayList();
            System.Collections.ArrayList types = new System.Collections.ArrayList();
            foreach( DesignDBFieldElement e in this.myItems )
            {
                ids.Add( e.Name );
                names.Add( e.Title );
                if( Util.HasContent( e.FieldWidth) )
                    types.Add( e.FieldType + "(" + e.FieldWidth + ")" );
                else
                    types.Add( e.FieldType );
            }
            // Pads the names and titles with spaces through Util.FixStringByteLength so that the
            // name and title columns line up across rows.
            Util.FixStringByteLength( ids, 2 , ' ' );
            Util.FixStringByteLength( names, 2 , ' ' );

            System.Collections.ArrayList strs = new System.Collections.ArrayList();
            // Each row is built from the type (with "(width)" added when a width is set), then the
            // title is put in front if shown, then the name in front of that. Ignoring padding,
            // name Id, title Key and type INT with width 4 give "Id Key INT(4)" when both flags
            // are on.
            for( int i= 0 ; i < this.Items.Count ; i ++ )
            {
                string s = (string)types[i];
                if( doc.ShowObjectTitle )
                    s = (string)names[i] + " " + s;
                if( doc.ShowObjectName )
                    s = (string)ids[i] + " " + s;
                strs.Add( s );
            }
            // The caption is appended only so it is included in the measurement, which keeps the
            // table at least as wide as its caption; it is never written to a field.
            strs.Add( this.Text );

            int newPreferredWidth = Util.GetMaxTextViewLength( this.Font, strs );
            // Adds a 20-unit margin to the measured width.
            newPreferredWidth += 20;

            // All rows are rewritten only when the width changes. Otherwise only the sender's row
            // is updated, which keeps a single field edit cheap.
            if( this.intPreferredWidth != newPreferredWidth )
            {
                this.intPreferredWidth = newPreferredWidth;

                for( int i= 0 ; i < this.Items.Count ; i ++ )
                {
                    DesignDBFieldElement field = (DesignDBFieldElement) this.Items[i];
                    field.Text = (string)strs[i];
                }
                return true;
            }
            else
            {
                if( sender != null )
                {
                    int idx = this.Items.IndexOf( sender );
                    if( idx >= 0 && idx < this.Items.Count )
                        sender.Text = (string)strs[idx];
                }
                return false;    
            }
        }
    }
	#endregion
}
