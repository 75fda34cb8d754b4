/*
 * Represents a named group box that holds tables, with the same name and title label handling as
 * tables, driven by the owning DesignDBDocument. RefreshSize2 is called from the document's
 * RefreshSize2. It recomputes each child table's width and layout, then grows the group until its
 * content and caption fit with a margin. It never shrinks the group.
 */
using XDesignerDom;

namespace XDBDesignerDom
{
	#region "类: DesignDBTableGroupElement - 表分组设计类"
    /// <summary>
    /// DesignDBTableGroupElement - 表分组设计类
    /// </summary>
    [DesignType("TableGroup",Icon="group.bmp")]
    [DesignProperty("ID")]
    [DesignProperty("Name")]
    [DesignProperty("Title")]
    [DesignProperty("Remark")]
    [DesignProperty("Left")]
    [DesignProperty("Top")]
    [DesignProperty("Width",100)]
    [DesignProperty("Height",100)]
    public class DesignDBTableGroupElement:XDesignerDom.DesignCaptionContainer
    {
        public DesignDBTableGroupElement()
        {
            this.strName = "";
            this.strTitle = "";
            this.strRemark = null;
            this.BackColor = System.Drawing.Color.FromArgb(0xff,0x84,0xa4,0xdf);
            this.CaptionBackColor = System.Drawing.SystemColors.Control;
            this.CaptionColor = System.Drawing.SystemColors.WindowText;
            this.CaptionAlign = System.Drawing.StringAlignment.Near;
            // A bold 10-point font for the caption; RefreshSize2 also uses it to measure the
            // caption's minimum width.
            this.Font = new System.Drawing.Font( "宋体", 10f, System.Drawing.FontStyle.Bold );
        }

        private string strName;
        private string strTitle;
        private string strRemark;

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

        public override bool InitDesignProperty()
        {
            int iCount = this.OwnerDocument.GetElementsCount( this.GetType() );
            strID = "Group" + iCount ;
            this.strName = "Group" + iCount ;
            this.strTitle = "数据表组" + iCount;

            return true;
        }

        /// <summary>
        /// The text is derived from name and title; assignments are ignored.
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



        internal void RefreshSize2()
        {
            // The foreach casts every child to a table, which relies on CanContainsElement
            // allowing only tables inside a group.
            foreach(DesignDBTableElement table in this.myItems)
            {
                table.RefreshPreferredWidth();
                table.ExecuteLayout();
            }

            System.Drawing.Font f = this.Font;
            // The measured caption width is a lower bound, so the title fits in the group's width.
            int minWidth = Util.GetMaxTextViewLength(f, new string[]{ this.Text } );

            System.Drawing.Rectangle bounds = this.GetContentBounds(false);
            int w = bounds.Right;
            if( w < minWidth )
                w = minWidth;
            // Example: content right edge 300 and caption width 120 give w = 320, and content
            // bottom 250 requires a height of 270. The size changes only when a dimension is too
            // small, and Math.Max keeps the larger existing value.
            w += 20;

            if( this.ClientWidth < w || this.ClientHeight < bounds.Bottom + 20 )
                this.SetClientSize( System.Math.Max( this.ClientWidth , w ) , System.Math.Max( this.ClientHeight , bounds.Bottom + 20 ) );
        }

        protected override void DrawContent(XDesignerDom.DesignPaintEventArgs e)
        {
            this.Icon = this.OwnerDocument.ImageList[ this.OwnerDocument.GetImageIndex( this ) ];
            base.DrawContent (e);
        }
    }
	#endregion
}
