/*
 * Represents a relationship line drawn between elements of the database diagram. Drawing and
 * endpoint handling come from the base link element; this type only gives a new link an ID of
 * "Link" followed by the element count from its owner document.
 */
using XDesignerDom;

namespace XDBDesignerDom
{
	#region "类: DesignDBFieldLinkElement - 表之间关系 设计类"
    /// <summary>
    /// DesignDBFieldLinkElement - 表之间关系 设计类
    /// </summary>
    [DesignType("Link",Icon="link.bmp")]
    [DesignProperty("ID")]
    [DesignProperty("X1")]
    [DesignProperty("Y1")]
    [DesignProperty("AX1",Browseable=false)]
    [DesignProperty("SourceIndex1",Browseable=false)]
    [DesignProperty("X2")]
    [DesignProperty("Y2")]
    [DesignProperty("AX2",Browseable=false)]
    [DesignProperty("AY2",Browseable=false)]
    [DesignProperty("AY1",Browseable=false)]
    [DesignProperty("SourceIndex2",Browseable=false)]
    [DesignProperty("Color",0xffff0000)]
    public class DesignDBFieldLinkElement:XDesignerDom.DesignLinkElement
    {
        public DesignDBFieldLinkElement()
        {
        }

        public override bool InitDesignProperty() 
        {
            int iCount = this.myOwnerDocument.GetElementsCount( this.GetType() );
            this.strID = "Link" + iCount ;
            return true;
        }
    }
	#endregion
}
