/*
 * Defines the root document of the database diagram designer. A static constructor registers the
 * document, group, table, field and link element types with the serialization list and loads their
 * shared icons, and CanContainsElement decides which element may sit inside which. Tables, groups
 * and fields ask the document, through GetDisplayName and LabelEditNameMode, how to show and edit
 * their labels, so changing ShowObjectName or ShowObjectTitle affects all of their text. When an
 * element moves, ElementLocationChange refreshes the top-level links whose endpoints match it.
 * RefreshSize2 resizes the top-level tables and groups, re-places them, fixes the document bounds
 * and redraws the bound control.
 */
using XDesignerDom;

namespace XDBDesignerDom
{
	#region "类: DesignDBDocument - 数据库文档设计对象类"
    /// <summary>
    /// DesignDBDocument - 数据库文档设计对象类
    /// </summary>
    [DesignType("DBDocument",Icon="database.bmp")]
    [DesignProperty("Title")]
    [DesignProperty("Name")]
    [DesignProperty("Desc")]
    [DesignProperty("Width",500)]
    [DesignProperty("Height",600)]
    [DesignProperty("BackColor", 0xff3a6ea5)]
    public class DesignDBDocument:XDesignerDom.DesignDocument
    {
        /// <summary>
        /// Static and shared by every document: the static constructor fills it once and both
        /// constructors assign it as ImageList, so all documents look up icons by the same short
        /// keys such as "key.bmp" and "field.bmp".
        /// </summary>
        private static XDesignerGUI.XImageList myStdImageList = null;

        static DesignDBDocument()
        {    	
            // Registration sits in the static constructor, which the runtime runs before the first
            // instance is created, so the element types are listed before any document is built or
            // deserialized.
            XDesignerDom.DesignSerializationInfoList.Instance.Add( typeof(DesignDBDocument));
            XDesignerDom.DesignSerializationInfoList.Instance.Add( typeof(DesignDBTableGroupElement));
            XDesignerDom.DesignSerializationInfoList.Instance.Add( typeof(DesignDBTableElement));
            XDesignerDom.DesignSerializationInfoList.Instance.Add( typeof(DesignDBFieldElement));
            XDesignerDom.DesignSerializationInfoList.Instance.Add( typeof(DesignDBFieldLinkElement));

            // Each icon is stored under a short key that matches the Icon names in the DesignType
            // attributes and the strings GetImageIndex looks up.
            myStdImageList = new XDesignerGUI.XImageList();
            System.Reflection.Assembly a = typeof(DesignDBDocument).Assembly;			
            myStdImageList.AddFromResource( a,"XDBDesigner.Dom.icon.database.bmp","database.bmp");
            myStdImageList.AddFromResource( a,"XDBDesigner.Dom.icon.field.bmp","field.bmp");
            myStdImageList.AddFromResource( a,"XDBDesigner.Dom.icon.group.bmp","group.bmp");
            myStdImageList.AddFromResource( a,"XDBDesigner.Dom.icon.key.bmp","key.bmp");
            myStdImageList.AddFromResource( a,"XDBDesigner.Dom.icon.link.bmp","link.bmp");
            myStdImageList.AddFromResource( a,"XDBDesigner.Dom.icon.table.bmp","table.bmp");
        }

        /// <summary>
        /// Deserialization constructor: the image list and default back color are set before
        /// InitSerialization, so a color read from the stream can replace the default.
        /// </summary>
        public DesignDBDocument(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            this.ImageList = myStdImageList;
            this.BackColor = System.Drawing.Color.FromArgb(58,110,165);
            this.InitSerialization( info, context );
        }

        public DesignDBDocument()
        {
            this.BackColor = System.Drawing.Color.FromArgb(58,110,165);
            this.ImageList = myStdImageList;
        }

        /// <summary>
        /// Together with bolShowObjectTitle, this flag picks the label text in GetDisplayName and
        /// the columns that DesignDBTableElement.RefreshPreferredWidth puts into each row.
        /// </summary>
        private bool bolShowObjectName = true;
        private bool bolShowObjectTitle = false;

        public bool ShowObjectName
        {
            get
            {
                return this.bolShowObjectName;
            }
            set
            {
                this.bolShowObjectName = value;
            }
        }

        public bool ShowObjectTitle
        {
            get
            {
                return this.bolShowObjectTitle;
            }
            set
            {
                this.bolShowObjectTitle = value;
            }
        }

        /// <summary>
        /// Falls back to the name whenever titles are off, so switching both flags off still shows
        /// the name. With name "Order" and title "Orders", both flags on gives "Order Orders", only
        /// titles on gives "Orders", and the other cases give "Order".
        /// </summary>
        internal string GetDisplayName(string name,string title)
        {
            if( this.bolShowObjectName )
                if( this.bolShowObjectTitle )
                    return name + " " + title;
                else
                    return name;
            else
                if( this.bolShowObjectTitle )
                    return title;
                else
                    return name;
        }
 
        /// <summary>
        /// When true, in-place label edits read and write an element's Name; when false, they read
        /// and write its Title.
        /// </summary>
        private bool bolLabelEditNameMode = true;

        public bool LabelEditNameMode
        {
            get
            {
                return this.bolLabelEditNameMode;
            }
            set
            {
                this.bolLabelEditNameMode = value;
            }
        }

        /// <summary>
        /// Still resolves a table when a field row is selected, by taking the field's parent. Any
        /// other selection, or no selection, gives null.
        /// </summary>
        public DesignDBTableElement CurrentTable
        {
            get
            {
                if( this.CurrentElement is DesignDBTableElement )
                    return (DesignDBTableElement)this.CurrentElement;
                else if( this.CurrentElement is DesignDBFieldElement )
                    return (DesignDBTableElement)this.CurrentElement.Parent;
                else
                    return null;
            }
        }


        /// <summary>
        /// Builds a new list on every call, holding the tables directly under the document plus the
        /// items of each top-level group. Links are not included, and nothing deeper than one group
        /// level is searched.
        /// </summary>
        public XDesignerDom.DesignElementList AllTables
        {
            get
            {
                XDesignerDom.DesignElementList list = new XDesignerDom.DesignElementList();
                foreach( XDesignerDom.DesignElement e in this.myItems )
                    if( e is DesignDBTableElement )
                        list.Add( e );
                    else if( e is DesignDBTableGroupElement )
                        list.AddRange( e.Items );
                return list;
            }
        }

        /// <summary>
        /// Primary-key fields get the key icon. Every other element uses the base lookup, and
        /// callers treat a negative index as "no image".
        /// </summary>
        public override int GetImageIndex(XDesignerDom.DesignElement element)
        {
            if( element is DesignDBFieldElement )
            {
                DesignDBFieldElement field = (DesignDBFieldElement)element;
                if( field.FieldPrimaryKey )
                    return this.ImageList.IndexOf("key.bmp");
                else
                    return this.ImageList.IndexOf("field.bmp");
            }
            else
                return base.GetImageIndex (element);
        }

        /// <summary>
        /// Enforces the diagram hierarchy: groups hold only tables, tables hold only fields, and
        /// the document holds anything except a bare field. Any other container accepts nothing.
        /// </summary>
        public override bool CanContainsElement(XDesignerDom.DesignElementContainer ContainerElement, System.Type ChildElementType)
        {
            if( ContainerElement is DesignDBTableGroupElement )
                return ChildElementType.Equals(typeof(DesignDBTableElement));
            else if( ContainerElement is DesignDBTableElement )
                return ChildElementType.Equals(typeof(DesignDBFieldElement));
            else if( ContainerElement is DesignDBDocument )
                return !ChildElementType.Equals(typeof(DesignDBFieldElement));
            else 
                return false;
        }

        /// <summary>
        /// Only links in the document's own top-level item list are checked. A link is refreshed
        /// when the moved element EqualsOrContains either of its endpoints.
        /// </summary>
        public override void ElementLocationChange(XDesignerDom.DesignElement element)
        {
            foreach( XDesignerDom.DesignElement e in this.myItems )
                if( e is DesignDBFieldLinkElement )
                {
                    DesignDBFieldLinkElement link = (DesignDBFieldLinkElement)e;
                    if( element.EqualsOrContains(link.Element1) 
                        || element.EqualsOrContains(link.Element2) )
                    {
                        // Invalidating before and after RefreshBounds repaints both the old area
                        // and the new area of the link. Without both calls, stale or missing line
                        // segments would remain on screen.
                        link.Invalidate();
                        link.RefreshBounds();
                        link.Invalidate();
                    }
                }
        }

        /// <summary>
        /// The order matters. Element sizes are recomputed first, FixBounds then updates the
        /// document from those sizes, and only after that is the control redrawn.
        /// </summary>
        public void RefreshSize2()
        {
            RefreshSize2( this.myItems );
            this.FixBounds( true );
            if( this.BindControl != null )
                this.BindControl.Refresh();
        }

        private void RefreshSize2(XDesignerDom.DesignElementList myList )
        {
            foreach( XDesignerDom.DesignElement e in myList )
                if( e is DesignDBTableElement )
                {
                    DesignDBTableElement table = (DesignDBTableElement)e;
                    table.RefreshPreferredWidth();
                    table.Resize();
                }
                else if( e is DesignDBTableGroupElement )
                {
                    DesignDBTableGroupElement tableGroup = (DesignDBTableGroupElement)e;
                    tableGroup.RefreshSize2();
                }
            // Runs after every child has its new size, so the base placement routine positions
            // children using the updated sizes.
            base.InitChildLocation( 20, 20 ,20 ,20 ,800 );
        }

    }
	#endregion
}
