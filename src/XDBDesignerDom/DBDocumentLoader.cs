/*
 * Imports a database structure into a DesignDBDocument, either from an XML model file or from a
 * live Jet, Oracle or SQL Server connection. The XML path turns each physical diagram into a
 * group, each table symbol in it into a table element placed at the symbol's rectangle, and each
 * column into a field element. The connection paths go through DBStructInformation and add tables
 * straight to the document, with no groups. Every load first clears the document and holds its
 * Loading flag on while it fills it. TableInformation is a field collection for one table and can
 * be written to or read from XML.
 */
using System;
using System.Data ;
using System.IO ;
using System.Data.OleDb ;
using System.Drawing ;
using System.Xml ;
using System.Collections.Specialized ;
using XDesignerDom ;

namespace XDBDesignerDom
{
	public class DBDocumentLoader
	{
		/// <summary>
		/// Target of every load; it stays null until set through the constructor or Document, and
		/// CheckDocument throws while it is null.
		/// </summary>
		private DesignDBDocument myDocument = null ;
		public DBDocumentLoader()
		{			
		}
		public DBDocumentLoader(DesignDBDocument doc)
		{
            myDocument = doc;
        }
		/// <summary>
		/// 要操作的文档对象
		/// </summary>
		public DesignDBDocument Document
		{
			set	{	myDocument = value ;	}
			get	{	return myDocument ;		}
		}

		/// <summary>
		/// 从XML文件中导入文档
		/// </summary>
		/// <param name="strUrl">文件路径</param>
		/// <returns></returns>
		public int LoadFromPDMFile(string strUrl)
		{
			// Checked before parsing so that no file is read when there is no document to fill.
			CheckDocument() ;
			XmlDocument doc = new XmlDocument() ;
			doc.Load(strUrl) ;
			return LoadFromPDMXMLDocument(doc) ;
		}

		/// <summary>
		/// 从XML文档中导入XDesignerDom文档
		/// </summary>
		/// <param name="doc">要导入的文档对象</param>
		/// <returns></returns>
		public int LoadFromPDMXMLDocument(XmlDocument doc)
		{
			CheckDocument() ;
			int nImportFields = 0 ;
			try
			{
				// Loading is reset in the finally block, so it is cleared again on an exception or
				// on the early return below.
				myDocument.Loading = true ;
				myDocument.Clear() ;

				// The prefixes map to the namespace URIs "attribute", "collection" and "object"
				// that every XPath below relies on.
				XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable) ;
				nsm.AddNamespace("a","attribute") ;
				nsm.AddNamespace("c","collection") ;
				nsm.AddNamespace("o","object") ;

				XmlNode modelNode = doc.SelectSingleNode("/Model/o:RootObject/c:Children/o:Model",nsm) ;
				// When the model node is missing, the document has already been cleared and
				// nothing is counted.
				if(modelNode == null)
					return 0 ;

				myDocument.Name = ReadXMLValue(modelNode,"a:Code",nsm) ;
				myDocument.Title = ReadXMLValue(modelNode,"a:Name",nsm) ;

				// Collected once and searched again for each table symbol in every diagram.
				XmlNodeList tablesNode = modelNode.SelectNodes  ("c:Tables/o:Table",nsm) ;				

				foreach(XmlNode diagramNode in modelNode.SelectNodes("c:PhysicalDiagrams/o:PhysicalDiagram",nsm))
				{
					DesignDBTableGroupElement group = new DesignDBTableGroupElement() ;
					myDocument.Add(group) ;					

					group.Name = ReadXMLValue(diagramNode,"a:Code",nsm) ;
					group.Title = ReadXMLValue(diagramNode,"a:Name",nsm) ;					
					// A group's ID is its code, so two diagrams with the same code get the same
					// ID.
					group.ID = group.Name ;					

					foreach(XmlNode tableNode in diagramNode.SelectNodes("c:Symbols/o:TableSymbol",nsm))
					{
						string strTableRef = ReadXMLValue(tableNode,"c:Object/o:Table/@Ref",nsm) ;
						// Symbols with no table reference are skipped.
						if(strTableRef == null)
							continue ;

						string strRect = ReadXMLValue(tableNode,"a:Rect",nsm) ;						
						int[] iRect = Util.ToInt32Values(strRect) ;
						Rectangle TableRect = Rectangle.Empty ;
						if(iRect != null && iRect.Length == 4)
						{
							// Each coordinate is scaled and truncated, so 1000 becomes (int)(1000
							// * 0.017) = 17.
							for(int i= 0;i<iRect.Length; i++)
								iRect[i] = (int)(iRect[i] * 0.017) ;
							// The four values are left, top, right, bottom. Any count other than
							// four leaves the bounds empty.
							TableRect = new Rectangle(iRect[0],iRect[1],iRect[2] - iRect[0],iRect[3] - iRect[1]) ;
						}
						

						// Linear search for the first table whose Id matches the symbol's
						// reference; if none matches, the symbol adds nothing. A table shown in
						// two diagrams becomes two separate table elements.
						foreach(XmlElement el in tablesNode)
						{
							if(el.GetAttribute("Id") == strTableRef)	//找到表
							{
								DesignDBTableElement table = new DesignDBTableElement() ;								
								group.Add(table);
								table.Bounds = TableRect ;
								table.Name = ReadXMLValue(el,"a:Code",nsm) ;
								table.Title = ReadXMLValue(el,"a:Name",nsm) ;
								table.ID = table.Name ;								

								StringCollection primKeys = new StringCollection();

								// The primary key reference names a key Id, and the column
								// references under that key become the primary key columns.
								string strPrimKeyRef = ReadXMLValue(el,"c:PrimaryKey/o:Key/@Ref",nsm) ;
								if(strPrimKeyRef != null)
								{
									foreach(XmlNode colRefNode in el.SelectNodes(
										"c:Keys/o:Key[@Id = '" + strPrimKeyRef + "']/c:Key.Columns/o:Column/@Ref",nsm))
										primKeys.Add(colRefNode.Value);
								}
								StringCollection indexedKeys = new StringCollection();

								// Columns of every key, the primary key included, are marked as
								// indexed.
								foreach(XmlNode colRefNode in el.SelectNodes("c:Keys/o:Key/c:Key.Columns/o:Column/@Ref",nsm))
									indexedKeys.Add(colRefNode.Value);

								foreach(XmlElement colEl in el.SelectNodes("c:Columns/o:Column",nsm))
								{
									// This count of imported columns is the method's return value.
									nImportFields ++ ;
									DesignDBFieldElement field = new DesignDBFieldElement() ;
									table.Add(field);
									field.Name = ReadXMLValue(colEl,"a:Code",nsm) ;
									field.Title = ReadXMLValue(colEl,"a:Name",nsm) ;
									field.ID = table.Name + "." + field.Name ;
									string strType = ReadXMLValue(colEl,"a:DataType",nsm) ;
									// Drops the size suffix, so "varchar(50)" becomes "varchar". A
									// "(" at position 0 is left in place.
									if(strType != null && strType.IndexOf("(") > 0)
										strType = strType.Substring(0,strType.IndexOf("(")) ;
									field.FieldType = strType ;
									field.FieldWidth = ReadXMLValue(colEl,"a:Length",nsm) ;
									// Both flags compare the column's Id attribute with the
									// collected column references.
									field.FieldPrimaryKey = primKeys.Contains(colEl.GetAttribute("Id")) ;
									field.FieldIndexed = indexedKeys.Contains(colEl.GetAttribute("Id")) ;
								}
							
								// Width and size are computed only after all fields have been
								// added.
								table.RefreshPreferredWidth() ;
								table.Resize();
								break ;
							}
						}
					}

					// Runs after all of the diagram's tables are added, with a margin of 20.
					group.CompressClientSize(20) ;
					group.SortChild(true,false) ;
				}

				// Stacks the groups vertically with a 10-pixel gap. Two groups 100 and 50 high get
				// tops 10 and 120, and nTop ends at 180.
				int nTop = 10 ;
				int nMaxWidth = 0 ;
				foreach(DesignElement el in myDocument.Items)
				{
					if(el is DesignDBTableGroupElement)
					{
						DesignDBTableGroupElement group = (DesignDBTableGroupElement)el ;
						group.Left = 10 ;
						group.Top = nTop ;
						nTop = nTop + group.Height + 10 ;
					}
					if(nMaxWidth < el.Width)
						nMaxWidth = el.Width ;
					// Recomputed on each pass, so the last pass covers all items; in the example
					// the bounds height is 180 + 20 = 200.
					myDocument.Bounds = new Rectangle(0,0,nMaxWidth + 20, nTop + 20) ;
				}				
				return nImportFields  ;
			}
			finally
			{
				myDocument.Loading = false ;
			}			
		}

		/// <summary>
		/// 从MDB文件中导入数据库结构
		/// </summary>
		/// <param name="strFileName">文件路径</param>
		/// <returns></returns>
		public int LoadFromMDB(string strFileName)
		{
			// The using block disposes the connection even if the import throws.
			using(OleDbConnection conn = new OleDbConnection())
			{						
				// The file name goes straight into the Jet OLE DB provider's data source.
				conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" + 
					"Data Source=" + strFileName ;
				conn.Open() ;
				int nCount = LoadFromJet40(conn) ;
				conn.Close() ;
				return nCount ;
			}
		}

		/// <summary>
		/// 用jet40数据库结构信息导入数据库结构
		/// </summary>
		/// <param name="connection">jet40数据库连接</param>
		/// <returns></returns>
		public int LoadFromJet40(OleDbConnection connection)
		{
			CheckDocument() ;

			DBStructInformation info = new DBStructInformation() ;
			int nCount = info.LoadFromJet40(connection) ;
			LoadFromDBStructInformation(info) ;
			// These values overwrite the fixed name that LoadFromDBStructInformation sets.
			myDocument.Desc = connection.ConnectionString ;
			// The title and name are the file name part of the data source path.
			myDocument.Title = System.IO.Path.GetFileName(connection.DataSource) ;
			myDocument.Name = myDocument.Title ;
			return nCount ;
		}

		/// <summary>
		/// 用oracle数据库结构信息导入数据库结构
		/// </summary>
		/// <param name="connection">oracle数据库连接</param>
		/// <returns></returns>
		public int LoadFromOracle(IDbConnection connection)
		{
			CheckDocument() ;

			DBStructInformation info = new DBStructInformation() ;
			int nCount = info.LoadFromOracle(connection) ;
			LoadFromDBStructInformation(info) ;
			myDocument.Desc = connection.ConnectionString ;
			// The name and title come from the connection's database name.
			myDocument.Name = connection.Database;
			myDocument.Title = myDocument.Name;
			return nCount ;
		}

		/// <summary>
		/// 用sqlserver数据库结构信息导入数据库结构
		/// </summary>
		/// <param name="connection">sqlserver数据库连接</param>
		/// <returns></returns>
		public int LoadFromSQLServer(IDbConnection connection)
		{
			CheckDocument() ;

			DBStructInformation info = new DBStructInformation() ;
			int nCount = info.LoadFromSQLServer(connection) ;
			LoadFromDBStructInformation(info) ;
			myDocument.Desc = connection.ConnectionString ;
			myDocument.Name = connection.Database;
			myDocument.Title = myDocument.Name;
			return nCount ;
		}

		/// <summary>
		/// 用数据库结构信息导入数据库结构
		/// </summary>
		/// <param name="info">数据库结构信息</param>
		private void LoadFromDBStructInformation(DBStructInformation info)
		{
			try
			{
				// Tables are added directly to the document rather than to a group.
				myDocument.Loading = true ;
				myDocument.Clear() ;

				// A placeholder name; the public callers replace it once this method returns.
				myDocument.Name = "分析数据库结果";
				foreach(TableInformation tableinfo in info)
				{
					DesignDBTableElement table = new DesignDBTableElement() ;
					table.Name = tableinfo.Name ;
					table.Title = tableinfo.Name ;
					table.ID = tableinfo.Name ;
					myDocument.Add(table);

					foreach(FieldInformation fieldinfo in tableinfo)
					{
						DesignDBFieldElement field = new DesignDBFieldElement() ;
						field.Name = fieldinfo.Name ;
						field.ID = tableinfo.Name + "." + fieldinfo.Name ;
						field.FieldType = fieldinfo.FieldType ;
						field.FieldWidth = fieldinfo.FieldWidth ;
						field.FieldNullable = fieldinfo.Nullable ;
						field.FieldIndexed = fieldinfo.Indexed ;
						field.FieldPrimaryKey = fieldinfo.PrimaryKey ;
						field.Title = fieldinfo.Description ;
						// Falls back to the field name when the column has no description.
						if(field.Title == null)
							field.Title = field.Name ;
						table.Add(field);
					}
				}
				// Loading is cleared before RefreshSize2 and UpdateView run; the finally block
				// clears it again if the build throws.
				myDocument.Loading = false ;
				myDocument.RefreshSize2();
				myDocument.UpdateView() ;
			}
			finally
			{
				myDocument.Loading = false ;
			}
		}

		/// <summary>
		/// 读取XML节点的值
		/// 如果该节点是Element，则返回其内容
		/// 如果该节点是其他类型(比如：属性)，则返回其值
		/// </summary>
		/// <param name="node">需要读取的的节点</param>
		/// <param name="path">相对node的XPATH路径</param>
		/// <param name="nsm">命名空间管理</param>
		/// <returns></returns>
		private string ReadXMLValue(System.Xml.XmlNode node,string path,XmlNamespaceManager nsm)
		{
			// Returns null when the path matches nothing, the text content for an element, and the
			// node value for an attribute. Callers test for null to detect missing references.
			System.Xml.XmlNode tNode = node.SelectSingleNode(path,nsm) ;
			if(tNode == null)
				return null ;			
			else if(tNode is XmlElement)
				return ((XmlElement)tNode).InnerText ;
			else 				
				return tNode.Value ;
		}

		/// <summary>
		/// 检查是否已经设置了文档
		/// </summary>
		private void CheckDocument()
		{
			// Every public load method calls this before it touches the document.
			if(myDocument == null)
				throw new InvalidOperationException("未设置要操作的文档") ;
		}
	}

	
	/// <summary>
	/// 表的结构信息
	/// </summary>
	public class TableInformation : System.Collections.CollectionBase
	{
		/// <summary>
		/// These hold the table's own attributes; the fields live in the inherited inner list.
		/// </summary>
		private string strName = null ;
		private string strRemark = null ;
		private string strDescription = null ;
		private object objTag = null ;

		/// <summary>
		/// 表的结构信息
		/// </summary>
		public TableInformation()
		{
		}

		/// <summary>
		/// 表名
		/// </summary>
		public string Name
		{
			set { strName = value ; }
			get	{ return strName ; }
		}
		/// <summary>
		/// 备注
		/// </summary>
		public string Remark
		{
			set	{ strRemark = value ; }
			get	{ return strRemark ; }
		}
		/// <summary>
		/// 表的描述
		/// </summary>
		public string Description
		{
			set { strDescription = value ; }
			get { return strDescription ; }
		}
		/// <summary>
		/// 标签对象
		/// </summary>
		public object Tag
		{
			set { objTag = value ; }
			get { return objTag ; }
		}

		/// <summary>
		/// 字段信息
		/// </summary>
		public FieldInformation this[int index]
		{
			// Casts the entry at the index; the list is filled only through Add.
			get { return (FieldInformation)base.InnerList[index] ; }
		}

		/// <summary>
		/// 按字段名索引字段
		/// </summary>
		public FieldInformation this[string strFieldName]
		{
			get
			{
				// Case-insensitive name match that returns the first hit, or null when no field
				// has that name.
				foreach(FieldInformation info in this)
					if(string.Compare(info.Name,strFieldName,true) == 0)return info ;
				return null ;
			}
		}

		/// <summary>
		/// 增加字段
		/// </summary>
		/// <param name="info">字段信息</param>
		internal void Add(FieldInformation info)
		{
			// The owner is set before the field joins the list.
			info.OwnerTable = this ;
			base.InnerList.Add(info) ;
		}

		/// <summary>
		/// 从一个XML对象中导入表信息
		/// </summary>
		/// <param name="RootElement">导入源</param>
		public void FromXML(System.Xml.XmlElement RootElement)
		{
			// Any fields already present are discarded before the import.
			base.Clear() ;
			strName = RootElement.GetAttribute("name") ;
			strRemark = RootElement.GetAttribute("remark") ;
			strDescription = RootElement.GetAttribute("description") ;

			// Only direct children named "field" are read, and each is added before FromXML runs,
			// so OwnerTable is already set while it loads.
			foreach(System.Xml.XmlNode node in RootElement.ChildNodes)
				if(node.Name == "field")
				{
					FieldInformation info = new FieldInformation() ;
					Add(info) ;
					info.FromXML((XmlElement)node) ;
				}
		}

		/// <summary>
		/// 将表的结构信息以XML形式导出
		/// </summary>
		/// <param name="RootElement">导出的目标对象</param>
		public void ToXML(System.Xml.XmlElement RootElement)
		{
			// Appends one "field" child per field after whatever children RootElement already has,
			// in the shape that FromXML reads back.
			XmlDocument doc = RootElement.OwnerDocument ;
			RootElement.SetAttribute("name",strName) ;
			RootElement.SetAttribute("remark",strRemark) ;
			RootElement.SetAttribute("description",Description) ;
			foreach(FieldInformation info in this)
			{
				XmlElement el = doc.CreateElement("field") ;
				RootElement.AppendChild(el) ;
				info.ToXML(el) ;
			}
		}
	}
}
