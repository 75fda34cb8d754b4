/*
 * Represents one column row inside a table box on the database diagram, holding the column's name,
 * title, type, width and flags. The setters for Name, Title, FieldType and FieldWidth, and label
 * edits, call UpdateTable. UpdateTable makes the parent table recompute its preferred width and,
 * when that width changes, lay its rows out again, but only when an owner document exists and is
 * not loading. The row text itself is written by the parent table. LabelText and EditLabelValue
 * ask the owning DesignDBDocument whether to show or edit the name or the title. The Is...Field
 * properties classify the type string by substring tests.
 */
using XDesignerDom;

namespace XDBDesignerDom
{
	#region "类: DesignDBFieldElement - 字段 设计类"
    /// <summary>
    /// DesignDBFieldElement - 字段 设计类
    /// </summary>
    [DesignType("Field",Icon="field.bmp")]
    [DesignProperty("ID")]
    [DesignProperty("Name")]
    [DesignProperty("Title")]
    [DesignProperty("Remark")]
    [DesignProperty("FieldType")]
    [DesignProperty("FieldWidth")]
    [DesignProperty("FieldFormat")]
    [DesignProperty("FieldNullable", true)]
    [DesignProperty("FieldPrimaryKey", false)]
    [DesignProperty("FieldIndexed", false)]
    [DesignProperty("FieldHasDefaultValue", false)]
    [DesignProperty("FieldDefaultValue")]
    [DesignProperty("FieldIsBoolean", false)]
    [DesignProperty("FieldTrueValue" )]
    [DesignProperty("FieldFalseValue" )]
    public class DesignDBFieldElement:XDesignerDom.DesignLabelElement
    {
        /// <summary>
        /// Name and title start empty, and InitDesignProperty fills them for newly created fields.
        /// The other text properties stay null until they are set.
        /// </summary>
        private string strName = "";
        private string strTitle = "";
        private string strRemark = null;
        private string strFieldType = null;
        private string strFieldWidth = null;
        private string strFieldFormat = null;
        private bool bolFieldNullable = true;
        private bool bolFieldPrimaryKey = false;
        private bool bolFieldIndexed = false;
        private bool bolFieldHasDefaultValue = false;
        private string strFieldDefaultValue = null;
        private bool bolFieldIsBoolean = false;
        private string strFieldTrueValue = null;
        private string strFieldFalseValue = null;
        /// <summary>
        /// Static, so every field shares this single brush instance.
        /// </summary>
        public static System.Drawing.SolidBrush BackBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(0xff,0xa9,0xd2,0xfe));


        public DesignDBFieldElement()
        {
            // Rows are single-line and near-aligned, so each fits the fixed row height that
            // DesignDBTableElement.ExecuteLayout assigns.
            this.bolMultiline = false;
            this.intAlign = System.Drawing.StringAlignment.Near;
        }


        public string Name
        {
            get
            {
                return this.strName;
            }
            set
            {
                // The value is stored before UpdateTable runs, because the table reads it while
                // rebuilding its row texts.
                this.strName = value;
                this.UpdateTable();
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
                this.UpdateTable();
            }
        }

        /// <summary>
        /// Qualified with the parent's name only when the parent is a table, giving for example
        /// "Orders.Id"; otherwise this returns just the field name.
        /// </summary>
        public string FullName
        {
            get
            {
                DesignDBTableElement myTable = this.myParent as DesignDBTableElement;
                if( myTable == null )
                    return this.strName;
                else
                    return myTable.Name + "." + this.strName;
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

        public string FieldType
        {
            get
            {
                return this.strFieldType;
            }
            set
            {
                this.strFieldType = value;
                this.UpdateTable();
            }
        }

        public string FieldWidth
        {
            get
            {
                return this.strFieldWidth;
            }
            set
            {
                this.strFieldWidth = value;
                this.UpdateTable();
            }
        }

        public string FieldFormat
        {
            get
            {
                return this.strFieldFormat;
            }
            set
            {
                this.strFieldFormat = value;
            }
        }

        public bool FieldNullable
        {
            get
            {
                return this.bolFieldNullable;
            }
            set
            {
                this.bolFieldNullable = value;
            }
        }

        public bool FieldPrimaryKey
        {
            get
            {
                return this.bolFieldPrimaryKey;
            }
            set
            {
                this.bolFieldPrimaryKey = value;
            }
        }

        public bool FieldIndexed
        {
            get
            {
                return this.bolFieldIndexed;
            }
            set
            {
                this.bolFieldIndexed = value;
            }
        }

        public bool FieldHasDefaultValue
        {
            get
            {
                return this.bolFieldHasDefaultValue;
            }
            set
            {
                this.bolFieldHasDefaultValue = value;
            }
        }

        public string FieldDefaultValue
        {
            get
            {
                return this.strFieldDefaultValue;
            }
            set
            {
                this.strFieldDefaultValue = value;
            }
        }

        public bool FieldIsBoolean
        {
            get
            {
                return this.bolFieldIsBoolean;
            }
            set
            {
                this.bolFieldIsBoolean = value;
            }
        }

        public string FieldTrueValue
        {
            get
            {
                return this.strFieldTrueValue;
            }
            set
            {
                this.strFieldTrueValue = value;
            }
        }

        public string FieldFalseValue
        {
            get
            {
                return this.strFieldFalseValue;
            }
            set
            {
                this.strFieldFalseValue = value;
            }

        }

        public bool IsStringField
        {
            get
            {
                if( this.strFieldType != null )
                {
                    string s = this.strFieldType.ToUpper();
                    // These are plain substring tests, so one type can match several kinds. "LONG"
                    // is also in IsBinaryField, and "NUMERIC" also counts as integer, so callers
                    // should not treat the kinds as exclusive.
                    return ( s.IndexOf("CHAR") >=0 || s.IndexOf("LONG") >=0 || s.IndexOf("TEXT") >=0 ); 
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Substring match on the upper-cased type, so "BIGINT", "INTEGER" and "NUMBER(10)" all
        /// count. A null type gives false.
        /// </summary>
        public bool IsIntegerField
        {
            get
            {
                if( this.strFieldType != null )
                {
                    string s = this.strFieldType.ToUpper();
                    return ( s.IndexOf("NUMBER") >=0 || s.IndexOf("INT") >=0 ||  s.IndexOf("NUMERIC") >=0 ); 
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// "NUMERIC" matches here and also in IsIntegerField, so a NUMERIC column reports both.
        /// </summary>
        public bool IsFloatField
        {
            get
            {
                if( this.strFieldType != null )
                {
                    string s = this.strFieldType.ToUpper();
                    return ( s.IndexOf("NUMERIC") >=0 || s.IndexOf("REAL") >=0 ||  s.IndexOf("DECIMAL") >=0 || s.IndexOf("MONEY") >=0 || s.IndexOf("FLOAT") >=0 ); 
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// A type such as "LONG RAW" matches both this property and IsStringField.
        /// </summary>
        public bool IsBinaryField
        {
            get
            {
                if( this.strFieldType != null )
                {
                    string s = this.strFieldType.ToUpper();
                    return ( s.IndexOf("LONG") >=0  || s.IndexOf("IMAGE") >=0 ); 
                }
                else
                    return false;
            }
        }
        
        /// <summary>
        /// The ID and name use the element count returned by the owner document: with a count of 3,
        /// the new field becomes Field3 and its title is a Chinese prefix plus 3. The backing
        /// fields are assigned directly, so UpdateTable does not run here.
        /// </summary>
        public override bool InitDesignProperty()
        {
            int iCount = this.OwnerDocument.GetElementsCount( this.GetType() );
            this.strID = "Field" + iCount ;
            this.strName = "Field" + iCount ;
            this.strTitle = "字段" + iCount  ;
            return true;
        }

        public override string LabelText
        {
            get
            {
                // Casts the owner to DesignDBDocument, so a field must belong to that document
                // type.
                DesignDBDocument doc = (DesignDBDocument)this.myOwnerDocument;
                return doc.GetDisplayName( this.strName,this.strTitle );
            }
        }

        private void UpdateTable()
        {
            // While the document is loading, no width recompute or relayout happens here.
            if( this.myOwnerDocument != null &&  !this.myOwnerDocument.Loading )
            {
                DesignDBTableElement myTable = this.myParent as DesignDBTableElement;
                if( myTable != null )
                    if( myTable.RefreshPreferredWidth( this ) )
                    {
                        // Layout is redone only when the preferred width changed. Otherwise
                        // RefreshPreferredWidth has already rewritten this field's own row text
                        // and nothing needs moving. The two Invalidate calls repaint both the old
                        // and the new table area.
                        myTable.Invalidate();
                        myTable.ExecuteLayout();
                        myTable.Invalidate();
                    }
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
                // Writes the edited text into the name or the title, following the document's
                // mode, and then refreshes the table so the row text shows the change.
                DesignDBDocument doc = (DesignDBDocument)this.myOwnerDocument;
                if( doc.LabelEditNameMode )
                    this.strName = value;
                else
                    this.strTitle = value;
                this.UpdateTable();
            }
        }

        public override bool RefreshView(XDesignerDom.DesignPaintEventArgs e)
        {
            // 如果显示比例小于 0.1 不显示
            if( this.myOwnerDocument.RuntimeScaleRate < 0.1 )
                return true;

            // The icon is resolved on every paint, so toggling FieldPrimaryKey switches between
            // the key and field icons. A negative index leaves the current image in place.
            int index = this.myOwnerDocument.GetImageIndex( this );
            if( index >= 0 )
                this.IconImage.Image = this.myOwnerDocument.ImageList[ index ];
            // Link highlighting takes priority over current-selection highlighting; a plain row
            // gets no fill here.
            if( this.LinkHightlight )
                 e.FillDrawRects( System.Drawing.SystemBrushes.Highlight, e.ViewBounds );
            else if( this.IsCurrent )
                e.FillDrawRects( System.Drawing.SystemBrushes.Info, e.ViewBounds );
            this.DrawContent( e );

            return true;
        }

        /// <summary>
        /// Highlighted rows use the system highlight text color so they stay readable on the
        /// highlight fill painted in RefreshView. The setter changes only the normal color.
        /// </summary>
        public override System.Drawing.Color TextColor
        {
            get
            {
                if( this.LinkHightlight )
                    return System.Drawing.SystemColors.HighlightText;
                else
                    return this.intTextColor;
            }
            set
            {
                this.intTextColor = value;
            }
        }
    }
	#endregion
}
