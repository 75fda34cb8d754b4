/*
 * Holds plain metadata for one column of a table described by TableInformation, kept separate from
 * the diagram elements. It supports XML load and save and classifies the type string by substring.
 * FromXML reads the attributes name, remark, description, type, width, nullable, key and indexed
 * from one element, and ToXML writes the same set with flags stored as "1" or "0". FullName and
 * ToString put the owner table's name in front when OwnerTable is set.
 */
namespace XDBDesignerDom {
	public class FieldInformation
	{
		private string strName = null;
		private string strRemark = null;
		private string strDescription = null;
		private string strFieldType = null;
		/// <summary>
		/// The width is a string that defaults to "0", but FromXML replaces it with whatever the
		/// width attribute holds.
		/// </summary>
		private string strFieldWidth = "0";
		private bool bolNullable = true;
		private bool bolPrimaryKey = false;
		private bool bolIndexed = false;
		/// <summary>
		/// Reference to the owning table; here it is used only to qualify FullName.
		/// </summary>
		private TableInformation myOwnerTable = null;


		#region "属性"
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


		public string Description
		{
			get
			{
				return this.strDescription;
			}
			set
			{
				this.strDescription = value;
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
			}
		}


        /// <summary>
        /// 是否字符型字段
        /// </summary>
        public bool IsString
        {
            get
            {
                if(this.strFieldType != null){
                    // The tests lower-case the type first and then match substrings, so "NVARCHAR"
                    // and "ntext" both count as strings.
                    string type = this.strFieldType.ToLower();
                    if(type.IndexOf("char") >= 0) {
                        return true;
                    }
                    else if(type.IndexOf("text") >= 0) {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// 是否整数型字段
        /// </summary>
        public bool IsInteger
        {
            get
            {
                if(this.strFieldType != null){
                    string type = this.strFieldType.ToLower();
                    // "bit" counts as an integer here, so a bit column reports IsInteger as true.
                    if(type.IndexOf("int") >= 0) {
                        return true;
                    }
                    else if(type.IndexOf("bit") >= 0) {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// 是否数字型字段
        /// </summary>
        public bool IsNumeric
        {
            get
            {
                if(this.strFieldType != null){
                    string type = this.strFieldType.ToLower();
                    // Decimal-style and floating types all count as numeric, so "decimal(10,2)"
                    // and "smallmoney" both match.
                    if(type.IndexOf("number") >= 0) {
                        return true;
                    }
                    else if(type.IndexOf("decimal") >= 0) {
                        return true;
                    }
                    else if(type.IndexOf("numeric") >= 0) {
                        return true;
                    }
                    else if(type.IndexOf("money") >= 0) {
                        return true;
                    }
                    else if(type.IndexOf("float") >= 0) {
                        return true;
                    }
                    else if(type.IndexOf("real") >= 0) {
                        return true;
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// 是否日期时间型字段
        /// </summary>
        public bool IsDateTime
        {
            get
            {
                if(this.strFieldType != null){
                    string type = this.strFieldType.ToLower();
                    if(type.IndexOf("date") >= 0) {
                        return true;
                    }
                    else if(type.IndexOf("datetime") >= 0) {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// 是否二进制字段
        /// </summary>
        public bool IsBinary
        {
            get
            {
                if(this.strFieldType != null){
                    string type = this.strFieldType.ToLower();
                    // "varbinary", "longtext" and "image" all match, so any type containing "long"
                    // counts as binary here.
                    if(type.IndexOf("binary") >= 0) {
                        return true;
                    }
                    else if(type.IndexOf("long") >= 0) {
                        return true;
                    }
                    else if(type.IndexOf("image") >= 0) {
                        return true;
                    }
                }

                return false;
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
			}
		}


		public bool Nullable
		{
			get
			{
				return this.bolNullable;
			}
			set
			{
				this.bolNullable = value;
			}
		}


		public bool PrimaryKey
		{
			get
			{
				return this.bolPrimaryKey;
			}
			set
			{
				this.bolPrimaryKey = value;
			}
		}


		public bool Indexed
		{
			get
			{
				return this.bolIndexed;
			}
			set
			{
				this.bolIndexed = value;
			}
		}


		public string FullName
		{
			get
			{
				if( this.myOwnerTable == null )
					return this.strName;
				else
					return this.myOwnerTable.Name + "." + this.strName;
			}
		}

		/// <summary>
		/// Returns FullName, so anything that shows the object as text displays "Table.Field" when
		/// an owner table is set.
		/// </summary>
		public override string ToString(){ 
			return this.FullName;
		}

		public TableInformation OwnerTable
		{
			get
			{
				return this.myOwnerTable;
			}
			set
			{
				this.myOwnerTable = value;
			}
		}

		#endregion

		#region "操作"

		/// <summary>
		/// 从 XML 中装载
		/// </summary>
		public void FromXML(System.Xml.XmlElement RootElement)
		{
			// GetAttribute returns an empty string for a missing attribute, so no text property is
			// null after loading. A flag is true only for the exact value "1", so a missing
			// nullable attribute makes the field not nullable even though the field's initial
			// value is true.
			this.strName = RootElement.GetAttribute("name");
			this.strRemark = RootElement.GetAttribute("remark");
			this.strDescription = RootElement.GetAttribute("description");
			this.strFieldType = RootElement.GetAttribute("type");
			this.strFieldWidth = RootElement.GetAttribute("width");
			this.bolNullable = RootElement.GetAttribute("nullable") == "1";
			this.bolPrimaryKey = RootElement.GetAttribute("key") == "1" ;
			this.bolIndexed = RootElement.GetAttribute("indexed") == "1";
		}


		/// <summary>
		/// 保存信息到XML
		/// </summary>
		public void ToXML(System.Xml.XmlElement RootElement)
		{
			// Flags are written as "1" or "0", the exact form FromXML checks for, so a save
			// followed by a load keeps them.
			RootElement.SetAttribute("name",this.Name);
			RootElement.SetAttribute("remark",this.Remark);
			RootElement.SetAttribute("description",this.Description);
			RootElement.SetAttribute("type",this.FieldType);
			RootElement.SetAttribute("width",this.FieldWidth);
			RootElement.SetAttribute("nullable",this.Nullable?"1":"0");
			RootElement.SetAttribute("key",this.PrimaryKey?"1":"0");
			RootElement.SetAttribute("indexed",this.Indexed?"1":"0");
		}
		#endregion


	}
}
