/*
 * Reads the user tables and columns of a database's catalogue into a list of table entries that
 * hold field entries. Each loader clears the list, then adds tables, then fields, then key marks
 * (and, for Oracle, comments). This order matters because later steps attach only to tables and
 * fields already present and drop rows that name anything else. Name lookups ignore case and give
 * the first match or null.
 */
using System;
using System.Data ;
using System.Data.OleDb ;

namespace XDBDesignerDom
{
	/// <summary>
	/// 数据库的结构信息：用户表及其字段，读自数据库的目录
	/// </summary>
	public class DBStructInformation : System.Collections.CollectionBase
	{
		/// <summary>
		/// Counts the fields added since the last Reset and is returned by every loader; columns of
		/// unknown tables are not counted.
		/// </summary>
		private int intFieldCount = 0 ;

		/// <summary>
		/// 表信息
		/// </summary>
		public TableInformation this[int index]
		{
			get { return (TableInformation)base.InnerList[index] ; }
		}

		/// <summary>
		/// 按表名索引表
		/// </summary>
		public TableInformation this[string strTableName]
		{
			get
			{
				// Linear scan that ignores case: "orders" finds "Orders", and of two names that
				// differ only in case the first one wins.
				foreach(TableInformation info in this)
					if(string.Compare(info.Name,strTableName,true) == 0)return info ;
				return null ;
			}
		}

		/// <summary>
		/// 从Jet4.0(Access)数据库的OLE DB结构表导入
		/// </summary>
		/// <returns>读取的字段个数</returns>
		public int LoadFromJet40(OleDbConnection connection)
		{
			Reset() ;
			// The fourth restriction, TABLE_TYPE = "TABLE", keeps only user tables, so views and
			// system tables get no entry and their columns are dropped below.
			foreach(DataRow row in connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[]{null,null,null,"TABLE"}).Rows)
				AddTable(row["TABLE_NAME"],row["DESCRIPTION"]) ;
			// Sorting by table and ordinal position adds each table's fields in column order; the
			// numeric DATA_TYPE is named through OleDbType, e.g. 130 becomes "WChar".
			foreach(DataRow row in connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns,null).Select("","TABLE_NAME,ORDINAL_POSITION"))
				AddField(row["TABLE_NAME"],row["COLUMN_NAME"],((OleDbType)Convert.ToInt32(row["DATA_TYPE"])).ToString(),
					row["CHARACTER_MAXIMUM_LENGTH"],Convert.ToBoolean(row["IS_NULLABLE"]),row["DESCRIPTION"]) ;
			foreach(DataRow row in connection.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys,null).Rows)
				SetKey(row["TABLE_NAME"],row["COLUMN_NAME"],true) ;
			foreach(DataRow row in connection.GetOleDbSchemaTable(OleDbSchemaGuid.Indexes,null).Rows)
				SetKey(row["TABLE_NAME"],row["COLUMN_NAME"],false) ;
			return intFieldCount ;
		}

		/// <summary>
		/// 从SQL Server的INFORMATION_SCHEMA视图导入；主键和唯一约束的字段算作有索引
		/// </summary>
		/// <returns>读取的字段个数</returns>
		public int LoadFromSQLServer(IDbConnection connection)
		{
			Reset() ;
			// Only "BASE TABLE" rows become tables, so views and their columns are skipped; no
			// descriptions are read here.
			foreach(DataRow row in Query(connection,"SELECT TABLE_NAME, TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES ORDER BY TABLE_NAME").Rows)
				if(Convert.ToString(row["TABLE_TYPE"]) == "BASE TABLE")
					AddTable(row["TABLE_NAME"],null) ;
			// Anything but "YES" counts as not nullable; a null CHARACTER_MAXIMUM_LENGTH, as for
			// numeric types, becomes an empty width.
			foreach(DataRow row in Query(connection,"SELECT TABLE_NAME, COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, IS_NULLABLE "
				+ "FROM INFORMATION_SCHEMA.COLUMNS ORDER BY TABLE_NAME, ORDINAL_POSITION").Rows)
				AddField(row["TABLE_NAME"],row["COLUMN_NAME"],Convert.ToString(row["DATA_TYPE"]),
					row["CHARACTER_MAXIMUM_LENGTH"],Convert.ToString(row["IS_NULLABLE"]) == "YES",null) ;
			foreach(DataRow row in Query(connection,"SELECT k.TABLE_NAME, k.COLUMN_NAME, c.CONSTRAINT_TYPE "
				+ "FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS c JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE k "
				+ "ON k.CONSTRAINT_SCHEMA = c.CONSTRAINT_SCHEMA AND k.CONSTRAINT_NAME = c.CONSTRAINT_NAME AND k.TABLE_NAME = c.TABLE_NAME").Rows)
			{
				string strType = Convert.ToString(row["CONSTRAINT_TYPE"]) ;
				// Primary-key columns are marked as key and indexed, unique-constraint columns
				// only as indexed; other constraint types are ignored.
				if(strType == "PRIMARY KEY" || strType == "UNIQUE")
					SetKey(row["TABLE_NAME"],row["COLUMN_NAME"],strType == "PRIMARY KEY") ;
			}
			return intFieldCount ;
		}

		/// <summary>
		/// 从Oracle的数据字典视图导入
		/// </summary>
		/// <returns>读取的字段个数</returns>
		public int LoadFromOracle(IDbConnection connection)
		{
			Reset() ;
			foreach(DataRow row in Query(connection,"SELECT TABLE_NAME FROM USER_TABLES ORDER BY TABLE_NAME").Rows)
				AddTable(row["TABLE_NAME"],null) ;
			foreach(DataRow row in Query(connection,"SELECT TABLE_NAME, COLUMN_NAME, DATA_TYPE, DATA_LENGTH, NULLABLE "
				+ "FROM USER_TAB_COLUMNS ORDER BY TABLE_NAME, COLUMN_ID").Rows)
				AddField(row["TABLE_NAME"],row["COLUMN_NAME"],Convert.ToString(row["DATA_TYPE"]),
					row["DATA_LENGTH"],Convert.ToString(row["NULLABLE"]) == "Y",null) ;
			foreach(DataRow row in Query(connection,"SELECT c.TABLE_NAME, k.COLUMN_NAME, c.CONSTRAINT_TYPE "
				+ "FROM USER_CONSTRAINTS c JOIN USER_CONS_COLUMNS k ON k.CONSTRAINT_NAME = c.CONSTRAINT_NAME").Rows)
				if(Convert.ToString(row["CONSTRAINT_TYPE"]) == "P")
					SetKey(row["TABLE_NAME"],row["COLUMN_NAME"],true) ;
			foreach(DataRow row in Query(connection,"SELECT TABLE_NAME, COLUMN_NAME FROM USER_IND_COLUMNS").Rows)
				SetKey(row["TABLE_NAME"],row["COLUMN_NAME"],false) ;
			// Comments come last because they need the fields to exist. A null comment arrives as
			// DBNull, fails the string test and leaves the description unchanged.
			foreach(DataRow row in Query(connection,"SELECT TABLE_NAME, COLUMN_NAME, COMMENTS FROM USER_COL_COMMENTS").Rows)
			{
				FieldInformation field = GetField(row["TABLE_NAME"],row["COLUMN_NAME"]) ;
				if(field != null && row["COMMENTS"] is string)
					field.Description = (string)row["COMMENTS"] ;
			}
			return intFieldCount ;
		}

		private void Reset()
		{
			base.Clear() ;
			intFieldCount = 0 ;
		}

		/// <summary>
		/// Copies every row into a detached DataTable, so the command and reader are disposed
		/// before the caller loops over the rows.
		/// </summary>
		private static DataTable Query(IDbConnection connection,string strSQL)
		{
			using(IDbCommand cmd = connection.CreateCommand())
			{
				cmd.CommandText = strSQL ;
				using(IDataReader reader = cmd.ExecuteReader())
				{
					DataTable table = new DataTable() ;
					table.Load(reader) ;
					return table ;
				}
			}
		}

		private void AddTable(object name,object description)
		{
			TableInformation table = new TableInformation() ;
			table.Name = Convert.ToString(name) ;
			table.Description = description as string ;
			base.InnerList.Add(table) ;
		}

		/// <summary>
		/// 增加字段；不属于已读用户表的列被忽略。没有宽度的类型宽度为空
		/// </summary>
		private void AddField(object tableName,object name,string type,object width,bool nullable,object description)
		{
			// Columns of tables not added earlier find no table and are dropped without being
			// counted.
			TableInformation table = this[Convert.ToString(tableName)] ;
			if(table == null)
				return ;
			FieldInformation field = new FieldInformation() ;
			field.Name = Convert.ToString(name) ;
			field.FieldType = type ;
			field.FieldWidth = Convert.ToString(width) ;
			field.Nullable = nullable ;
			field.Description = description as string ;
			table.Add(field) ;
			intFieldCount ++ ;
		}

		private FieldInformation GetField(object tableName,object name)
		{
			TableInformation table = this[Convert.ToString(tableName)] ;
			return table == null ? null : table[Convert.ToString(name)] ;
		}

		/// <summary>
		/// 标记索引字段；主键字段同时有索引
		/// </summary>
		private void SetKey(object tableName,object name,bool primaryKey)
		{
			FieldInformation field = GetField(tableName,name) ;
			if(field == null)
				return ;
			// Flags are only set, never cleared, so a column met by both key and index rows keeps
			// its primary-key mark whichever comes first.
			field.Indexed = true ;
			if(primaryKey)
				field.PrimaryKey = true ;
		}
	}
}
