/*
 * Keeps an in-memory DataSet mirror of a SQL Server database's user tables, lets the caller change
 * that schema through one shared open connection, and writes a C# row class for each table.
 * GetDbStruct rebuilds the mirror from the catalog procedures, and each column carries
 * ExtendedProperties in two sets: the working values (TypeName, DataLength, OperType) and the last
 * values known to be in the database (Saved*). The schema methods send DDL first and change the
 * DataSet only once the command succeeds, so the two stay in step. The export methods walk the
 * DataSet and its relations and emit one UTF-16 .cs file per table into the output folder.
 * ConnString has to be set before any database method, because they all use the connection it
 * opens.
 */
using System;
using System.Xml ;
using System.Data ;
using System.Data.SqlClient ;
using System.Collections ;
using System.IO ;
using System.Text ;
using System.Windows.Forms;

namespace Will.Trilobita.Builder
{
	/// <summary>
	/// Shared by callers through Instance, though the public constructor lets other instances be
	/// made as well.
	/// </summary>
	public  class DbProvider
	{
		/// <summary>
		/// Created on the first read of Instance and reused after that.
		/// </summary>
		private static DbProvider _Instance=null;

		/// <summary>
		/// Config.xml sits in the process's current directory, so which file is used depends on
		/// where the program was started.
		/// </summary>
		private string ConfigPath=Environment.CurrentDirectory+"\\Config.xml";
		/// <summary>
		/// Holds the loaded configuration; the Style setter writes it back to ConfigPath on every
		/// change.
		/// </summary>
		private XmlDocument ConfigDoc=new XmlDocument();

		/// <summary>
		/// Holds the last connection string that opened without error; it stays empty until
		/// ConnString is set.
		/// </summary>
		private string _ConnString=string.Empty;

		/// <summary>
		/// The single connection that every SQL method uses; it is null until ConnString opens one.
		/// </summary>
		private SqlConnection conn=null;

		/// <summary>
		/// The type table that GetDataType builds lazily and caches.
		/// </summary>
		private FieldInfo[] MyFieldInfo=null;

		/// <summary>
		/// The working schema: tables with their columns, primary keys and relations, and no rows,
		/// since GetDbStruct fills each table with "where 1=2".
		/// </summary>
		private DataSet ds=new DataSet("Trilobita");

		/// <summary>
		/// Table names already written during one ExportSourceFile run; they stop the relation walk
		/// from writing a table twice or looping, and the set is cleared at the end of the run.
		/// </summary>
		private Hashtable ExportedTables=new Hashtable();

		/// <summary>
		/// Written as the namespace of every generated class.
		/// </summary>
		public string DefaultNameSpace="Will.Trilobita";
		private string _OutPutPath=Environment.CurrentDirectory+@"\UserDatabase";
		/// <summary>
		/// Full paths of the files written by the private ExportSingleTable overload; the Files
		/// getter empties the list each time it is read.
		/// </summary>
		private ArrayList _Files=new ArrayList();

		/// <summary>
		/// Creates Config.xml with empty Connection and Style elements when the file is missing, so
		/// the Style property always finds a node; otherwise it loads the existing file.
		/// </summary>
		public DbProvider()
		{
			if(!File.Exists(ConfigPath))
			{
				ConfigDoc.InnerXml="<Trilobita><Connection String='' /><Style Style='' /></Trilobita>";
				ConfigDoc.Save(ConfigPath);
				_ConnString="";
			}
			else 
			{
				ConfigDoc.Load(ConfigPath);
			}
		}

		/// <summary>
		/// Lazy accessor: the first call builds the provider and so creates or reads Config.xml.
		/// </summary>
		public static DbProvider Instance
		{
			get
			{
				if(_Instance==null) _Instance =new DbProvider();
				return _Instance;
			}
		}

		/// <summary>
		/// Returns the live DataSet. GetDbStruct replaces it, so a reference taken before a reload
		/// goes stale.
		/// </summary>
		public DataSet NowDataSet
		{
			get
			{
				return ds;
			}
		}

		/// <summary>
		/// 为标识符加上双引号
		/// </summary>
		private static string QuoteName(string AName)
		{
			return "\""+(AName==null?"":AName.Replace("\"","\"\""))+"\"";
		}

		/// <summary>
		/// 为标识符加上方括号
		/// </summary>
		private static string BracketName(string AName)
		{
			return "["+(AName==null?"":AName.Replace("]","]]"))+"]";
		}

		/// <summary>
		/// 转义字符串常量中的单引号
		/// </summary>
		private static string QuoteLiteral(string AValue)
		{
			return AValue==null?"":AValue.Replace("'","''");
		}

		/// <summary>
		/// 生成代码中字符串常量值的表达式(转义单引号)
		/// </summary>
		private static string LiteralExpression(DataColumn ACol,string AExpr)
		{
			if(ACol.DataType==typeof(string))
				return "("+AExpr+"==null?\"\":"+AExpr+".Replace(\"'\",\"''\"))";
			return AExpr;
		}
		
		#region 设置主键

		/// <summary>
		/// 设置主键
		/// </summary>
		/// <param name="ATableName">表名</param>
		/// <param name="AKeys">主键DataColumn类型的集合</param>
		public void SetPrimaryKey(string ATableName,DataColumn[] AKeys)
		{
			// An empty key list is refused before anything is sent, so an existing key is never
			// dropped without a replacement.
			if(AKeys==null || AKeys.Length==0)
					throw new Exception("该表没有设置主键");
				
			DataTable tab=ds.Tables[ATableName];
			if(tab==null)
				throw new Exception("未找到该表");

			DataColumn[] Old=tab.PrimaryKey;

			// The drop runs first and its failure is swallowed, which covers tables that have no
			// key yet.
			string ExecuteString="alter table "+QuoteName(ATableName)+" drop constraint "+QuoteName("PK_"+ATableName.Trim());
			SqlCommand Comm=new SqlCommand(ExecuteString,conn);
			try
			{
				try
				{
					Comm.ExecuteNonQuery();
				}
				catch{}
				// The DataSet key is cleared before the add. If the add fails, the exception
				// propagates and the table is left with no key in the DataSet.
				tab.PrimaryKey=null;
				ExecuteString="alter table "+QuoteName(ATableName)+" add constraint "+QuoteName("PK_"+ATableName.Trim())+" PRIMARY KEY CLUSTERED (";
				foreach(DataColumn Key in AKeys)
				{
					ExecuteString+=BracketName(Key.ColumnName)+",";
				}
				// Removes the trailing comma. For table Orders with keys Id and Line the result is
				// alter table "Orders" add constraint "PK_Orders" PRIMARY KEY CLUSTERED
				// ([Id],[Line]) on [PRIMARY].
				ExecuteString=ExecuteString.Substring(0,ExecuteString.Length-1)+ ") on [PRIMARY]";
				Comm.CommandText=ExecuteString;
				Comm.ExecuteNonQuery();
				tab.PrimaryKey=AKeys;
			}
			finally
			{
				Comm.Dispose();
			}
			
		}

		#endregion

		#region 设置外键

		/// <summary>
		/// 设置外键
		/// </summary>
		/// <param name="ATable">子表</param>
		/// <param name="AFTable">母表</param>
		/// <param name="ACols">子表列</param>
		/// <param name="AFCols">母表列</param>
		public void SetFKey(string ATable,string AFTable,DataColumn[] ACols,DataColumn[] AFCols)
		{
			DataTable tab=ds.Tables[ATable];
			if(tab==null)
				throw new Exception("未找到该表");
			//先移除以前设置的约束
			RmoveFKey(AFTable,ATable);
			if(ACols==null || AFCols==null || ACols.Length==0 || AFCols.Length==0 || ACols.Length!=AFCols.Length)
				return;
			
			// "with nocheck" adds the constraint without checking existing rows. The name
			// FK_child_parent is reused as the DataSet relation name, which is how RmoveFKey later
			// finds the constraint to drop.
			string sql="alter table "+QuoteName(ATable)+" with nocheck add constraint "+QuoteName("FK_"+ATable.Trim()+"_"+AFTable)+" FOREIGN KEY (";
			foreach(DataColumn AC in ACols)
				sql+=BracketName(AC.ColumnName)+",";
			sql=sql.Substring(0,sql.Length-1)+") REFERENCES "+QuoteName(AFTable)+"(";
			foreach(DataColumn AC in AFCols)
				sql+=BracketName(AC.ColumnName)+",";
			sql=sql.Substring(0,sql.Length-1)+")";
			
			SqlCommand Comm=new SqlCommand(sql,conn);
			try
			{
				Comm.ExecuteNonQuery();
				tab.ParentRelations.Add("FK_"+ATable.Trim()+"_"+AFTable,AFCols,ACols);
			}
			finally
			{
				Comm.Dispose();
			}
		}

		/// <summary>
		/// 移除表的外键
		/// </summary>
		/// <param name="AFTable">母表名</param>
		/// <param name="ATable">子表名</param>
		public void RmoveFKey(string AFTable,string ATable)
		{
			DataTable tab=ds.Tables[ATable];
			if(tab==null)
				throw new Exception("未找到该表");
			string FKeyName="";
			foreach(DataRelation rel in tab.ParentRelations)
			{
				if(rel.ParentTable.TableName.Trim().ToUpper()==AFTable.Trim().ToUpper())
				{
					FKeyName=rel.RelationName;
					break;
				}
			}
			if(FKeyName.Trim()=="")
				return;

			// The relation name is used as the constraint name, which works because both SetFKey
			// and GetDbStruct name relations after their database constraints.
			string sql="alter table "+QuoteName(ATable)+" drop constraint "+QuoteName(FKeyName);
			SqlCommand Comm=new SqlCommand(sql,conn);
			try
			{
				Comm.ExecuteNonQuery();
				tab.ParentRelations.Remove(FKeyName);
			}
			finally
			{
				Comm.Dispose();
			}
		}

		#endregion

		#region XSD文件操作

		/// <summary>
		/// Reverts a column's unsaved edits by copying the Saved* values back into the working
		/// properties. It needs every Saved* key to be present, because the bool casts throw on a
		/// missing entry.
		/// </summary>
		public void RestoreTable(DataColumn ACol)
		{
			ACol.ColumnName=ACol.ExtendedProperties["SavedName"].ToString();
			ACol.ExtendedProperties["TypeName"]=ACol.ExtendedProperties["SavedType"];
			ACol.ExtendedProperties["DataLength"]=ACol.ExtendedProperties["SavedLen"] ;
			ACol.AllowDBNull=(bool)ACol.ExtendedProperties["SavedIsNull"];
			ACol.AutoIncrement=(bool)ACol.ExtendedProperties["SaveAuto"];
		}
		
		/// <summary>
		/// 添加新的表
		/// </summary>
		/// <param name="ATableName">表名</param>
		/// <returns>成功返回新表对象,失败返回Null</returns>
		public DataTable AddTable(string ATableName)
		{
			string sql="create table "+QuoteName(ATableName)+"(\"Default Field\" char(10) not null)";
			SqlCommand comm=new SqlCommand(sql,conn);
			try
			{
				comm.ExecuteNonQuery();
				//建立Table的数据结构
				DataTable AT=new DataTable(ATableName);
				DataColumn ACol=new DataColumn("Default Field",typeof(string));
				// The working and Saved* values are set to the same thing, so CommitTableChange
				// sees no pending change; an empty OperType produces no statement.
				ACol.ExtendedProperties.Add("OperType",""); 
				ACol.ExtendedProperties.Add("SavedName","Default Field"); 
				ACol.ExtendedProperties.Add("SavedType","char"); 
				ACol.ExtendedProperties.Add("SavedLen","10"); 
				ACol.ExtendedProperties.Add("SavedIsNull",false);
				ACol.ExtendedProperties.Add("SaveAuto",false); 
				ACol.ExtendedProperties.Add("DataLength","10"); 
				ACol.ExtendedProperties.Add("TypeName","char"); 
				ACol.AllowDBNull=false;
				AT.Columns.Add(ACol);
				ds.Tables.Add(AT);
				return AT;
			}
			catch
			{
				// Any failure returns null, whether from the SQL command or from adding to the
				// DataSet.
				return null;
			}
			finally
			{
				comm.Dispose();
			}
		}
		
		/// <summary>
		/// 更改数据表名
		/// </summary>
		/// <param name="AOldName">原来的名称</param>
		/// <param name="ANewName">新的名称</param>
		public void UpdateTabelName(string AOldName,string ANewName)
		{
			// The names go through parameters, so no quoting is needed; the DataSet table is
			// renamed only after sp_rename succeeds.
			string sql="EXEC sp_rename @OldName,@NewName";
			SqlCommand comm=new SqlCommand(sql,conn);
			comm.Parameters.AddWithValue("@OldName",AOldName);
			comm.Parameters.AddWithValue("@NewName",ANewName);
			try
			{
				comm.ExecuteNonQuery();
				ds.Tables[AOldName].TableName=ANewName;
			}
			finally
			{
				comm.Dispose();
			}			
		}

		/// <summary>
		/// 删除表
		/// </summary>
		/// <param name="ATableName">表名</param>
		public void DeleteTable(string ATableName)
		{
			// If the drop fails, the exception propagates and the table stays in the DataSet.
			string sql="drop table "+QuoteName(ATableName);
			SqlCommand comm=new SqlCommand(sql,conn);
			try
			{
				comm.ExecuteNonQuery();
				// Removed from the DataSet only after the drop succeeds, with the relations and
				// keys to its parents, which the DataSet would not let go otherwise.
				ds.Tables[ATableName].ParentRelations.Clear();
				ds.Tables[ATableName].Constraints.Clear();
				ds.Tables.Remove(ds.Tables[ATableName]);
			}
			finally
			{
				comm.Dispose();
			}
		}

		/// <summary>
		/// 将对表的更改提交到数据库中
		/// </summary>
		/// <param name="ATable">表对象</param>
		public void CommitTableChange(DataTable ATable)
		{
			SqlTransaction tran=conn.BeginTransaction();
			// Collects the columns whose statements ran, so their Saved* values are updated only
			// after the commit.
			ArrayList Ran=new ArrayList();
			try
			{
				foreach(DataColumn col in ATable.Columns)
				{
					//表明该列的操作形式
					string sql="";
					bool LenChanged=false;
					//将数据类型转换
					FieldInfo[] FIs=GetDataType();
					foreach(FieldInfo FI in FIs)
					{
						if(FI.DataType.Trim().ToUpper()==col.ExtendedProperties["TypeName"].ToString().Trim().ToUpper() )
						{
							LenChanged=FI.AllowLenChange;
							//转换类型
							try
							{
								col.DataType=FI.TransType;
							}
							catch
							{
								// Types in the table that have no TransType, such as varchar, end
								// up as System.String, either through this catch or through the
								// null check below.
								col.DataType=Type.GetType("System.String");
							}
							if(col.DataType==null)
								col.DataType=Type.GetType("System.String");
							break;
						}
					}
					
					switch(col.ExtendedProperties["OperType"].ToString().Trim())
					{
						// "1>1" adds a column. Without a length the add has no explicit null
						// clause.
						case "1>1":		//插入
								if(!col.AutoIncrement)
								{
									sql="alter table "+QuoteName(ATable.TableName)+" add "+QuoteName(col.ColumnName)+" "+col.ExtendedProperties["TypeName"].ToString();
									if(LenChanged)
										sql+="("+col.ExtendedProperties["DataLength"].ToString()+") null";
									if(!col.AllowDBNull)
									{
										// A "|" separates statements that run one after another.
										// For example, a varchar column Code of length 20 that is
										// not null gives an add as varchar(20) null, then an alter
										// column to varchar(20) not null, so the add can succeed
										// on a table that already has rows.
										sql+="|";
										sql+="alter table "+QuoteName(ATable.TableName)+" alter column"+
											QuoteName(col.ColumnName)+" "+col.ExtendedProperties["TypeName"].ToString();
										if(LenChanged)
											sql+="("+col.ExtendedProperties["DataLength"].ToString()+")";
										sql+=" not null";
									}
								}
								else
									sql="alter table "+QuoteName(ATable.TableName)+" add "+QuoteName(col.ColumnName)+" "+
										col.ExtendedProperties["TypeName"].ToString()+
										" not null IDENTITY (1,1)";
							break;
						// "1=1" alters the column found by its saved name, setting type, length
						// and nullability in a single statement.
						case "1=1":		//修改
						
								sql="alter table "+QuoteName(ATable.TableName)+" alter column "+
									QuoteName(col.ExtendedProperties["SavedName"].ToString())+" "+
									col.ExtendedProperties["TypeName"].ToString();
								if(LenChanged)
									sql+="("+col.ExtendedProperties["DataLength"].ToString()+")";
								
								//改变可为空情况
								sql+=" "+(col.AllowDBNull?"null":"not null");
								//改变列名,在所有的修改语句之后
								if(col.ColumnName.Trim().ToUpper()!=col.ExtendedProperties["SavedName"].ToString().Trim().ToUpper())
									sql+="|EXECUTE sp_rename '"+QuoteLiteral(ATable.TableName +"."+col.ExtendedProperties["SavedName"].ToString())+"', '"+QuoteLiteral(col.ColumnName)+"', 'COLUMN'";
							
							break;
						// "1<1" drops the column under its saved name. Any other OperType, such as
						// the empty default, sends nothing.
						case "1<1":		//删除
							
								sql="alter table "+QuoteName(ATable.TableName)+" drop column "+
									QuoteName(col.ExtendedProperties["SavedName"].ToString());
						
							break;

					}
					
					if(sql!="")
					{
						// Each piece runs as its own command inside the transaction, in the order
						// it was appended.
						string[] SqlStrings=sql.Split('|');
						foreach(string Statements in SqlStrings)
						{
							using(SqlCommand comm=new SqlCommand(Statements,conn,tran))
								comm.ExecuteNonQuery();
						}
						Ran.Add(col);
					}
				}
				tran.Commit();
				// The Saved* values are updated only for columns whose statements ran, and only
				// once the transaction commits, so they match the database. OperType is not
				// reset here.
				foreach(DataColumn col in Ran)
				{
					col.ExtendedProperties["SavedName"]=col.ColumnName;
					col.ExtendedProperties["SavedType"]=col.ExtendedProperties["TypeName"];
					col.ExtendedProperties["SavedLen"]=col.ExtendedProperties["DataLength"];
					col.ExtendedProperties["SavedIsNull"]=col.AllowDBNull;
					col.ExtendedProperties["SaveAuto"]=col.AutoIncrement;
				}
			}
			catch(Exception Ex)
			{
				tran.Rollback();
				// Only the message is kept; the original exception type is not passed on.
				throw new Exception(Ex.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// 得到合法的数据类型
		/// </summary>
		/// <returns>类型信息数组</returns>
		public FieldInfo[] GetDataType()
		{
			if(MyFieldInfo==null)
			{
				// Built once and cached; entries are filled in place.
				MyFieldInfo=new FieldInfo[24];
				MyFieldInfo[0].DataType="bigint";
				MyFieldInfo[0].AllowAuto=true;
				MyFieldInfo[0].AllowLenChange=false;
				MyFieldInfo[0].TransType=Type.GetType("System.Int64");
				MyFieldInfo[0].DefaultLen=8;

				MyFieldInfo[1].DataType="binary";
				MyFieldInfo[1].AllowAuto=false;
				MyFieldInfo[1].AllowLenChange=true;
				// binary, image and varbinary map to byte arrays, and decimal, numeric, money and
				// smallmoney all map to Decimal.
				MyFieldInfo[1].TransType=Type.GetType("System.Byte[]");
				MyFieldInfo[1].DefaultLen=50;

				MyFieldInfo[2].DataType="bit";
				MyFieldInfo[2].AllowAuto=false;
				MyFieldInfo[2].AllowLenChange=false;
				MyFieldInfo[2].DefaultLen=1;
				MyFieldInfo[2].TransType=Type.GetType("System.Boolean");
				
				// The character and text types, timestamp and uniqueidentifier set no TransType,
				// so CommitTableChange treats those columns as strings.
				MyFieldInfo[3].DataType="char";
				MyFieldInfo[3].AllowAuto=false;
				MyFieldInfo[3].AllowLenChange=true;
				MyFieldInfo[3].DefaultLen=10;
				
				MyFieldInfo[4].DataType="datetime";
				MyFieldInfo[4].AllowAuto=false;
				MyFieldInfo[4].AllowLenChange=false;
				MyFieldInfo[4].DefaultLen=8;
				MyFieldInfo[4].TransType=Type.GetType("System.DateTime");
				
				MyFieldInfo[5].DataType="decimal";
				MyFieldInfo[5].AllowAuto=false;
				MyFieldInfo[5].AllowLenChange=false;
				MyFieldInfo[5].DefaultLen=9;
				MyFieldInfo[5].TransType=Type.GetType("System.Decimal");
				
				MyFieldInfo[6].DataType="float";
				MyFieldInfo[6].AllowAuto=false;
				MyFieldInfo[6].AllowLenChange=false;
				MyFieldInfo[6].DefaultLen=8;
				MyFieldInfo[6].TransType=Type.GetType("System.Double");
				
				MyFieldInfo[7].DataType="image";
				MyFieldInfo[7].AllowAuto=false;
				MyFieldInfo[7].AllowLenChange=false;
				MyFieldInfo[7].DefaultLen=16;
				MyFieldInfo[7].TransType=Type.GetType("System.Byte[]");
				
				MyFieldInfo[8].DataType="int";
				MyFieldInfo[8].AllowAuto=true;
				MyFieldInfo[8].AllowLenChange=false;
				MyFieldInfo[8].DefaultLen=4;
				MyFieldInfo[8].TransType=Type.GetType("System.Int32");
				
				MyFieldInfo[9].DataType="money";
				MyFieldInfo[9].AllowAuto=false;
				MyFieldInfo[9].AllowLenChange=false;
				MyFieldInfo[9].DefaultLen=8;
				MyFieldInfo[9].TransType=Type.GetType("System.Decimal");
				
				MyFieldInfo[10].DataType="nchar";
				MyFieldInfo[10].AllowAuto=false;
				MyFieldInfo[10].AllowLenChange=true;
				MyFieldInfo[10].DefaultLen=10;

				MyFieldInfo[11].DataType="ntext";
				MyFieldInfo[11].AllowAuto=false;
				MyFieldInfo[11].AllowLenChange=false;
				MyFieldInfo[11].DefaultLen=16;

				MyFieldInfo[12].DataType="numeric";
				MyFieldInfo[12].AllowAuto=false;
				MyFieldInfo[12].AllowLenChange=false;
				MyFieldInfo[12].DefaultLen=9;
				MyFieldInfo[12].TransType=Type.GetType("System.Decimal");
				
				MyFieldInfo[13].DataType="nvarchar";
				MyFieldInfo[13].AllowAuto=false;
				MyFieldInfo[13].AllowLenChange=true;
				MyFieldInfo[13].DefaultLen=50;
				
				MyFieldInfo[14].DataType="real";
				MyFieldInfo[14].AllowAuto=false;
				MyFieldInfo[14].AllowLenChange=false;
				MyFieldInfo[14].DefaultLen=4;
				MyFieldInfo[14].TransType=Type.GetType("System.Single");
				
				MyFieldInfo[15].DataType="smalldatetime";
				MyFieldInfo[15].AllowAuto=false;
				MyFieldInfo[15].AllowLenChange=false;
				MyFieldInfo[15].DefaultLen=4;
				MyFieldInfo[15].TransType=Type.GetType("System.DateTime");
				
				MyFieldInfo[16].DataType="smallint";
				MyFieldInfo[16].AllowAuto=true;
				MyFieldInfo[16].AllowLenChange=false;
				MyFieldInfo[16].DefaultLen=2;
				MyFieldInfo[16].TransType=Type.GetType("System.Int16");
				
				MyFieldInfo[17].DataType="smallmoney";
				MyFieldInfo[17].AllowAuto=false;
				MyFieldInfo[17].AllowLenChange=false;
				MyFieldInfo[17].DefaultLen=4;
				MyFieldInfo[17].TransType=Type.GetType("System.Decimal");
				
				MyFieldInfo[18].DataType="text";
				MyFieldInfo[18].AllowAuto=false;
				MyFieldInfo[18].AllowLenChange=false;
				MyFieldInfo[18].DefaultLen=16;
				
				MyFieldInfo[19].DataType="timestamp";
				MyFieldInfo[19].AllowAuto=false;
				MyFieldInfo[19].AllowLenChange=false;
				MyFieldInfo[19].DefaultLen=8;
				
				MyFieldInfo[20].DataType="tinyint";
				MyFieldInfo[20].AllowAuto=true;
				MyFieldInfo[20].AllowLenChange=false;
				MyFieldInfo[20].DefaultLen=1;
				// tinyint is given Int16.
				MyFieldInfo[20].TransType=Type.GetType("System.Int16");
				
				MyFieldInfo[21].DataType="varbinary";
				MyFieldInfo[21].AllowAuto=false;
				MyFieldInfo[21].AllowLenChange=true;
				MyFieldInfo[21].DefaultLen=50;
				MyFieldInfo[21].TransType=Type.GetType("System.Byte[]");
				
				MyFieldInfo[22].DataType="varchar";
				MyFieldInfo[22].AllowAuto=false;
				MyFieldInfo[22].AllowLenChange=true;
				MyFieldInfo[22].DefaultLen=50;
				
				MyFieldInfo[23].DataType="uniqueidentifier";
				MyFieldInfo[23].AllowAuto=false;
				MyFieldInfo[23].AllowLenChange=false;
				MyFieldInfo[23].DefaultLen=16;
			}
			return MyFieldInfo;
		}

		#region 风格

		/// <summary>
		/// 风格
		/// </summary>
		public string Style
		{
			get
			{
				return ConfigDoc.SelectSingleNode("//Style").Attributes["Style"].Value;
			}
			set
			{
				ConfigDoc.SelectSingleNode("//Style").Attributes["Style"].Value=value;
				ConfigDoc.Save(ConfigPath);
			}
		}
		#endregion

		// 连接字符串
		/// <summary>
		/// 连接字符串
		/// </summary>
		public string ConnString
		{
			get
			{
				return _ConnString;
			}
			set
			{
				if(value.Trim()!="")
				{
					if(conn!=null && conn.State==ConnectionState.Open)
					{
						conn.Close();
						conn.Dispose();
					}
					// conn is replaced before Open. If Open fails, conn is left holding the
					// unopened connection while ConnString still returns the previous value.
					conn =new SqlConnection(value);
					try
					{
						// DoEvents keeps the window responsive around the blocking Open.
						Application.DoEvents();
						conn.Open();
						Application.DoEvents();
						_ConnString=value;
						Application.DoEvents();
					}
					catch(Exception Ex)
					{
						System.Console.Write(Ex.Message);
						throw new Exception(Ex.Message);
					}
					finally
					{
					}
				}
			}
		}

		#region 得到所有表

		/// <summary>
		/// 得到某数据库所有的表
		/// </summary>
		/// <returns>所有表名称</returns>
		private string[] GetTabels()
		{
			string sql="select name from sysobjects where type = 'U'";
			SqlCommand comm=new SqlCommand(sql,conn);
			try
			{
				SqlDataReader read=comm.ExecuteReader();
				if(read==null)
					return null;
				ArrayList AL=new ArrayList();
				while(read.Read())
					AL.Add(read.GetString(0));
				read.Close();
				comm.Dispose();
				if(AL.Count>0)
				{
					string[] AryString=new string[AL.Count];
					for(int i=0;i<AryString.Length;i++)
						AryString[i]=(string)AL[i];
					return AryString;
				}
				else
					return null;
			}
			finally
			{
			}
		}
		#endregion

		#region 获取数据库

		/// <summary>
		/// 得到某个表
		/// </summary>
		/// <param name="AName">表名称</param>
		/// <returns>数据表</returns>
		public DataTable GetTable(string AName)
		{
			return ds.Tables[AName] ;
		}
		
		/// <summary>
		/// 得到整个数据库的框架
		/// </summary>
		/// <returns></returns>
		public DataSet GetDbStruct()
		{
			try
			{
				string[] AryStrings=GetTabels();
				if(AryStrings!=null)
				{
					#region 建立框架
					
					//如果ds已经在使用则先释放掉

					try
					{
						ds.Dispose();
					}
					catch
					{
					}
					ds=new DataSet("Trilobita");
					
					SqlCommand comm=null;
					SqlDataAdapter SDA=null;
					foreach(string s in AryStrings)
					{
						try
						{
							// "where 1=2" returns no rows, so Fill only creates the table and its
							// columns. A table that fails here is skipped without notice.
							comm=new SqlCommand("select * from "+QuoteName(s)+" where 1=2",conn);
							SDA=new SqlDataAdapter(comm);
							SDA.Fill(ds,s );
							SDA.Dispose();
							comm.Dispose();
						}
						catch
						{
						}
					}
					#endregion
					
					#region 设定主键
					
					foreach(string Tab in AryStrings)
					{
						// sp_pkeys returns one row per key column; the collected columns become
						// the table's PrimaryKey.
						comm=new SqlCommand("exec sp_pkeys "+QuoteName(Tab),conn);
						SqlDataReader read=comm.ExecuteReader();
						if(read==null) continue;
						try
						{
							ArrayList Cols=new ArrayList();
							while(read.Read())
							{
								Cols.Add(ds.Tables[Tab].Columns[read["COLUMN_NAME"].ToString()]);
							}
							if(Cols.Count==0)
							{
								read.Close();
								continue;
							}
							
							DataColumn[] DaryColumns=new DataColumn[Cols.Count];
							for(int i=0;i<DaryColumns.Length;i++)
								DaryColumns[i]=(DataColumn)Cols[i];
							ds.Tables[Tab].PrimaryKey=DaryColumns;
						}
						catch(Exception Ex)
						{
							System.Console.Write(Ex.Message);
						}
						read.Close();
					}
					#endregion

					#region 设置列的特性
					foreach(string Tab in AryStrings)
					{
						comm=new SqlCommand("exec sp_columns "+QuoteName(Tab),conn);
						SqlDataReader read=comm.ExecuteReader();
						if(read==null)continue;
						try
						{
						
							while(read.Read())
							{
								// TYPE_NAME can read like "int identity"; the first word is kept
								// as the type, and the word identity marks the column as
								// auto-increment.
								string DataType=read["TYPE_NAME"].ToString().Trim().Split(' ')[0];
								// Working and Saved* values start out equal and OperType starts
								// empty, so a freshly loaded column has no pending change. A
								// second Add of the same key would throw, which this reader's
								// catch absorbs.
								ds.Tables[Tab].Columns[read["COLUMN_NAME"].ToString()].ExtendedProperties.Add("OperType","");
								ds.Tables[Tab].Columns[read["COLUMN_NAME"].ToString()].ExtendedProperties.Add("SavedName",read["COLUMN_NAME"].ToString()); 
								ds.Tables[Tab].Columns[read["COLUMN_NAME"].ToString()].ExtendedProperties.Add("SavedType",DataType); 
								ds.Tables[Tab].Columns[read["COLUMN_NAME"].ToString()].ExtendedProperties.Add("SavedLen",read["LENGTH"].ToString().Trim());
								// The saved nullability and auto-increment are the database's,
								// from sp_columns, as set on the column just below.
								ds.Tables[Tab].Columns[read["COLUMN_NAME"].ToString()].ExtendedProperties.Add("SavedIsNull",read["IS_NULLABLE"].ToString().Trim().ToUpper()=="YES");
								ds.Tables[Tab].Columns[read["COLUMN_NAME"].ToString()].ExtendedProperties.Add("SaveAuto",read["TYPE_NAME"].ToString().Trim().IndexOf("identity")>=0); 
								ds.Tables[Tab].Columns[read["COLUMN_NAME"].ToString()].ExtendedProperties.Add("DataLength",read["LENGTH"].ToString().Trim()); 
								ds.Tables[Tab].Columns[read["COLUMN_NAME"].ToString()].ExtendedProperties.Add("TypeName",DataType); 
								ds.Tables[Tab].Columns[read["COLUMN_NAME"].ToString()].AllowDBNull=read["IS_NULLABLE"].ToString().Trim().ToUpper()=="YES";
								if(read["TYPE_NAME"].ToString().Trim().IndexOf("identity")>=0)
									ds.Tables[Tab].Columns[read["COLUMN_NAME"].ToString()].AutoIncrement=true;

							}
						}
						catch
						{
						}
						finally
						{
							if(read!=null)
								read.Dispose();
						}
						
					}
					#endregion

					#region 建立约束

					foreach(string Tab in AryStrings)
					{
						try 
						{
							// Tab is passed as the primary-key table, so every row returned is a
							// foreign key that points at Tab.
							comm=new SqlCommand("exec sp_fkeys "+QuoteName(Tab),conn);
							SqlDataReader read=comm.ExecuteReader();
							if(read==null)continue;
							try
							{
								// Maps each constraint name to its column pairs, so a key over
								// several columns becomes one relation.
								Hashtable Keys=new Hashtable();
								while(read.Read())
								{
									DataTable FTab=ds.Tables[read["FKTABLE_NAME"].ToString()];
									if(!Keys.Contains(read["FK_NAME"].ToString()))
									{
										ArrayList FieldList=new ArrayList();
										Keys.Add(read["FK_NAME"].ToString(),FieldList);
									}
									ArrayList A=(ArrayList)Keys[read["FK_NAME"].ToString()];
									// Each pair is stored as "childTable|parentColumn|childColumn"
									// and split again below; for example "Lines|Id|OrderId".
									A.Add(FTab.TableName+"|"+read["PKCOLUMN_NAME"].ToString()+"|"+read["FKCOLUMN_NAME"].ToString());
								}
								
								IDictionaryEnumerator IDE=Keys.GetEnumerator();
								while(IDE.MoveNext())
								{
									DictionaryEntry DE=(DictionaryEntry)IDE.Current;
									ArrayList V=(ArrayList)DE.Value;
									DataColumn[] FaMatch=new DataColumn[V.Count] ;
									DataColumn[] FoMatch=new DataColumn[V.Count];
									for(int i=0;i<V.Count;i++)
									{
										string[] Match=((string)V[i]).Split('|');
										FaMatch[i]=ds.Tables[Tab].Columns[Match[1]];
										FoMatch[i]=ds.Tables[Match[0]].Columns[Match[2]];
									}
									// The relation is added from the parent side, under the
									// database constraint name, with Tab's columns as parents and
									// the foreign-key table's columns as children.
									ds.Tables[Tab].ChildRelations.Add(DE.Key.ToString(),FaMatch,FoMatch);
								}
							}
							catch(Exception Ex)
							{
								Console.Write(Ex.Message);
							}
							finally
							{
								if(read!=null) read.Dispose();
							}
						}
						catch(Exception Ex)
						{
							Console.Write(Ex.Message);
						}
					}
					return ds;
					#endregion
				}
				return null;
			}
			finally
			{
			}

		}
		#endregion
		#endregion

		#region 导出模块


		/// <summary>
		/// 输出源文件路径
		/// </summary>
		public string OutPutPath
		{
			get
			{
				return _OutPutPath;
			}
			set
			{
				_OutPutPath=value;
				Directory.CreateDirectory(_OutPutPath);
			}
		}

		/// <summary>
		/// 导出生成的文件信息
		/// </summary>
		public FileInfo[] Files
		{
			get
			{
				if(_Files==null) return null;
				FileInfo[] AryFiles=new FileInfo[_Files.Count];
				for(int i=0;i<AryFiles.Length;i++)
					AryFiles[i]=new FileInfo((string)_Files[i]);
				_Files.Clear();
				return AryFiles;
			}
		}
		#region 导出源代码文件

		/// <summary>
		/// 导出源文件
		/// </summary>
		/// <param name="ALabel">导出进度标签</param>
		public void ExportSourceFile(RichTextBox ALabel)
		{
			if(!Directory.Exists(_OutPutPath))
				Directory.CreateDirectory(_OutPutPath);
			foreach(DataTable DT in ds.Tables)
			{
				ExportSingleTable(DT,ALabel);
			}
			_Files.Clear();
			ExportedTables.Clear();
		}

		
		/// <summary>
		/// 导出某个特定的Table
		/// </summary>
		/// <param name="ATableName">表名称</param>
		public void ExportSingleTable(string ATableName)
		{
			ExportSingleTable(ds.Tables[ATableName]);
		}
		/// <summary>
		/// Writes one table, then recurses into every child and parent table, so exporting one
		/// table also exports everything connected to it.
		/// </summary>
		private void ExportSingleTable(DataTable ATable)
		{
			// A DisplayExpression of "1>2" marks a table that is not exported; any other non-empty
			// value turns on the object pool in the generated class.
			if(ATable.DisplayExpression=="1>2") return;

			FileStream fs=null;
			StreamWriter sw=null;
			try
			{
				// The path is added to _Files after the file is written and before the recursion,
				// which stops a relation cycle from coming back to this table.
				if(_Files.Contains(OutPutPath+"\\"+ATable.TableName+".cs")) return;
				fs=new FileStream(OutPutPath+"\\"+ATable.TableName+".cs",FileMode.Create);
				sw=new StreamWriter(fs,Encoding.Unicode );
				sw.WriteLine("using System;");
				sw.WriteLine("using Will.Trilobita.Engine;");
				sw.WriteLine("namespace "+DefaultNameSpace);
				sw.WriteLine("{");
				sw.WriteLine("	/// <summary>");
				sw.WriteLine("	/// 表ENUM的DTO对象");
				sw.WriteLine("	/// </summary>");
				sw.WriteLine("	/// <remarks>Example Code Team</remarks>");
				bool ObjectPool=ATable.DisplayExpression.Trim()!="";
				sw.WriteLine("	[TableAttribute(\""+ATable.TableName+"\","+ObjectPool.ToString().ToLower()+")]");
				sw.WriteLine("	public partial class "+ATable.TableName+" : TrilobitaRow");
				sw.WriteLine("	{");
				WriteConstructor(sw,ATable);

				WriteField(sw,ATable);

				WriteMethod(sw,ATable);

				WriteStaticMethod(sw,ATable);	

				sw.WriteLine("	}");
				sw.WriteLine("}");

				_Files.Add(OutPutPath+"\\"+ATable.TableName+".cs");
				foreach(DataRelation Rel in ATable.ChildRelations)
				{
					ExportSingleTable(Rel.ChildTable );
				}
				
				foreach(DataRelation Rel in ATable.ParentRelations)
				{
					ExportSingleTable(Rel.ParentTable );
				}

			}
			catch
			{
				// The error is passed up unchanged; the finally block still closes the streams.
				throw;
			}
			finally
			{
				// If opening the file failed, sw is null; the Close exception is swallowed here.
				try
				{
					sw.Close();
					fs.Close();
				}
				catch{}
			}		
		}

		/// <summary>
		/// 导出某个特定的Table
		/// </summary>
		/// <param name="ATable">表</param>
		/// <param name="ALabel">进度标签</param>
		public void ExportSingleTable(DataTable ATable,RichTextBox ALabel)
		{
			if(ATable.DisplayExpression=="1>2") return;
			
			FileStream fs=null;
			StreamWriter sw=null;
			try
			{
				if(ExportedTables.Contains(ATable.TableName)) return;

				// The table is marked before the recursion, so a cycle that leads back here
				// returns at once.
				ExportedTables.Add(ATable.TableName,null);
				foreach(DataRelation Rel in ATable.ChildRelations)
				{
					ExportSingleTable(Rel.ChildTable,ALabel);
					// The break makes this loop follow only the first child relation.
					break;
				}
				if(ALabel!=null) ALabel.AppendText("正在建立文件:"+ATable.TableName+".cs......\r\n");
				fs=new FileStream(OutPutPath+"\\"+ATable.TableName+".cs",FileMode.Create);
				sw=new StreamWriter(fs,Encoding.Unicode );
				sw.WriteLine("using System;");
				sw.WriteLine("using Will.Trilobita.Engine;");
				sw.WriteLine("namespace "+DefaultNameSpace);
				sw.WriteLine("{");
				sw.WriteLine("	/// <summary>");
				sw.WriteLine("	/// 表ENUM的DTO对象");
				sw.WriteLine("	/// </summary>");
				sw.WriteLine("	/// <remarks>Example Code Team </remarks>");
			
				bool ObjectPool=ATable.DisplayExpression.Trim()!="";
				sw.WriteLine("	[TableAttribute(\""+ATable.TableName+"\","+ObjectPool.ToString().ToLower()+")]");
				sw.WriteLine("	public partial class "+ATable.TableName+" : TrilobitaRow");
				sw.WriteLine("	{");
				WriteConstructor(sw,ATable);

				WriteField(sw,ATable);

				WriteMethod(sw,ATable);

				WriteStaticMethod(sw,ATable);	

				sw.WriteLine("	}");
				sw.WriteLine("}");

				if(ALabel!=null) ALabel.AppendText("导出文件"+ATable.TableName+".cs成功\r\n");
			}
			catch(Exception Ex)
			{
				Console.Write(Ex.Message) ;
				if(ALabel!=null) ALabel.AppendText("导出文件"+ATable.TableName+".cs失败!原因:"+Ex.Message+"\r\n");
			}
			finally
			{
				try
				{
					sw.Close();
					fs.Close();
				}
				catch{}
			}
		}


		/// <summary>
		/// 输出构造函数
		/// </summary>
		/// <param name="AWriter">文件流</param>
		/// <param name="ATable">输出的表</param>
		private void WriteConstructor(StreamWriter AWriter,DataTable ATable)
		{
			bool ObjectPool=ATable.DisplayExpression.Trim()!="";
			AWriter.WriteLine("		#region 构造函数");
			if(ObjectPool)
			{
				AWriter.WriteLine("		/// <summary>");
				AWriter.WriteLine("		/// 静态构造函数，用于构造事件表"+ATable.TableName+"行");
				AWriter.WriteLine("		/// </summary>");
				AWriter.WriteLine("		/// <remarks>Example Code Team</remarks>");
				AWriter.WriteLine("		static "+ATable.TableName+"()");
				AWriter.WriteLine("		{");
				AWriter.WriteLine("			RefreshObjectPool();");
				AWriter.WriteLine("		}");
			}
			AWriter.WriteLine("		/// <summary>");
			AWriter.WriteLine("		/// 默认构造函数，用于新增表"+ATable.TableName+"行");
			AWriter.WriteLine("		/// </summary>");
			AWriter.WriteLine("		/// <remarks>Example Code Team</remarks>");
			AWriter.WriteLine("		public "+ATable.TableName+"():base()"  );
			AWriter.WriteLine("		{"  );
			AWriter.WriteLine("			this.TableName = \""+ATable.TableName+"\";");
			AWriter.WriteLine("			AfterNewRowEvent += new Will.Trilobita.Engine.TrilobitaRow.NewedRow(AfterNewRow);");
			AWriter.WriteLine("			AfterUpdateRowEvent += new UpdatedRow(AfterUpdateRow);");
			if(ObjectPool)
			{
				AWriter.WriteLine("			AfterDeleteRowEvent += new Will.Trilobita.Engine.TrilobitaRow.DeletedRow(AfterDeleteRow);");
			}
			AWriter.WriteLine("		}");

			AWriter.WriteLine("		/// <summary>");
			AWriter.WriteLine("		/// 完全构造函数，用于得到表"+ATable.TableName+"中某特定行所有信息");
			AWriter.WriteLine("		/// </summary>");
			AWriter.WriteLine("		/// <remarks>Example Code Team</remarks>");
			string AcceptParameters="";
			foreach(DataColumn Col in ATable.Columns)
				AcceptParameters+=Col.DataType.ToString().Split('.')[1].Trim() +" A"+Col.ColumnName+",";
			if(AcceptParameters.Trim().Length>0)
				AcceptParameters=AcceptParameters.Substring(0,AcceptParameters.Length-1);
			AWriter.WriteLine("		private "+ATable.TableName+"("+AcceptParameters+")"  );
			AWriter.WriteLine("		{"  );
			AWriter.WriteLine("		    this.Status = WillStatus.None;");
			foreach(DataColumn Col in ATable.Columns)
				AWriter.WriteLine("			this._"+Col.ColumnName+" = A"+Col.ColumnName+";");
			// The Old copies of the key columns start equal to the loaded values.
			foreach(DataColumn Col in ATable.PrimaryKey)
				AWriter.WriteLine("			this.Old"+Col.ColumnName+" = A"+Col.ColumnName+";");
			AWriter.WriteLine("		}");
			

			AWriter.WriteLine("		#endregion\r\n");
		}
		/// <summary>
		/// 输出列属性
		/// </summary>
		/// <param name="AWriter">文件流</param>
		/// <param name="ATable">输出的表</param>
		private void WriteField(StreamWriter AWriter,DataTable ATable)
		{
			AWriter.WriteLine("		#region table field information");
			foreach(DataColumn col in ATable.Columns)
			{
				// The second attribute argument is "N" for value types other than DateTime and "S"
				// for everything else, which includes strings, DateTime and byte arrays.
				AWriter.WriteLine("		[Will.Trilobita.Engine.Field(\""+col.ColumnName+"\",\""+((col.DataType.IsValueType && col.DataType.ToString()!="System.DateTime")?"N":"S")+"\","+col.MaxLength +","+this.CheckKey (col)+","+col.AutoIncrement .ToString ().ToLower()+")]");
				AWriter.WriteLine("		"+col.DataType.ToString().Split('.')[1]+" _"+col.ColumnName+";");
				if(CheckKey (col)=="true")
					AWriter.WriteLine("		"+col.DataType.ToString ().Split('.')[1]+" Old"+col.ColumnName+";");
			}
			AWriter.WriteLine("		#endregion \r\n");

			AWriter.WriteLine("		#region open property");
			foreach(DataColumn col in ATable.Columns)
			{
				AWriter.WriteLine("		public "+col.DataType .ToString ().Split('.')[1]+" "+col.ColumnName);
				AWriter.WriteLine("		{");
				AWriter.WriteLine("			get{return this._"+col.ColumnName+";}");
				//可以进行更改的
				if(!col.AutoIncrement )
				{
					AWriter.WriteLine("			set\r\n			{" );
					AWriter.WriteLine("				this._"+col.ColumnName+" = value;" );
					AWriter.WriteLine("				this.SetFlag();\r\n			}"   );
				}
				AWriter.WriteLine("		}");
			}
			AWriter.WriteLine("		#endregion \r\n");
		}

		/// <summary>
		/// 检查是否是主键
		/// </summary>
		/// <param name="ACol">列</param>
		/// <returns></returns>
		private string CheckKey(DataColumn ACol)
		{
			DataColumn[] PKeys=ACol.Table.PrimaryKey;
			foreach(DataColumn K in PKeys)
				if(K==ACol)
					return "true";
			return "false";
		}

		/// <summary>
		/// 输出函数
		/// </summary>
		/// <param name="AWriter">文件流</param>
		/// <param name="ATable">输出的表</param>
		private void WriteMethod(StreamWriter AWriter,DataTable ATable)
		{		
			AWriter.WriteLine("		#region 方法");			
			//联系数据表
			foreach(DataRelation Rel in ATable.ParentRelations)
			{
				DataTable Table=Rel.ParentTable;
				DataColumn[] Pra=Rel.ChildColumns ;	
				string TempPara="";
				// The child columns are passed in relation order to the parent's static Get
				// method, whose parameters follow the parent's primary-key order.
				foreach (DataColumn  DC in Pra)
					TempPara+="this._"+DC.ColumnName +",";
				if(TempPara.Trim().Length>0)
					TempPara=TempPara.Substring(0,TempPara.Length-1);
				AWriter.WriteLine("		/// <summary>");
				AWriter.WriteLine("		/// 得到对应母表"+Table.TableName+"的纪录对象");
				AWriter.WriteLine("		/// </summary>");
				AWriter.WriteLine("		/// <remarks>Example Code Team</remarks>");
				AWriter.WriteLine("		public "+Table.TableName+" Get"+Table.TableName+"()");
				AWriter.WriteLine("		{");
				AWriter.WriteLine("			return "+Table.TableName+".Get"+Table.TableName+"("+TempPara+");");
				AWriter.WriteLine("		}");
			}

			//联系数据表
			foreach(DataRelation Rel in ATable.ChildRelations)
			{
				DataTable Table=Rel.ChildTable;
				int ParentCount=Rel.ParentColumns.Length ;
				string TempPredicate="";
				for(int j=0;j<ParentCount;j++)
				{
					
					// Child columns that are not value types, or that are DateTime, are put in
					// single quotes, with strings escaped through LiteralExpression; numeric
					// columns go in bare.
					if(!(Rel.ChildColumns[j].DataType .IsValueType && Rel.ChildColumns[j].DataType.ToString()!="System.DateTime"))
					{
						if(j<ParentCount-1)	// 不是最后一个时加And
							TempPredicate+=Rel.ChildColumns[j].ColumnName +"='\"+"+LiteralExpression(Rel.ParentColumns[j],"this._"+Rel.ParentColumns [j] .ColumnName) +"+\"' and ";
						else
							TempPredicate+=Rel.ChildColumns[j].ColumnName +"='\"+"+LiteralExpression(Rel.ParentColumns[j],"this._"+Rel.ParentColumns [j] .ColumnName) +"+\"'\"";
					}
					else
					{
						if(j<ParentCount-1)	// 不是最后一个时加And
							TempPredicate+=Rel.ChildColumns[j].ColumnName +"=\"+this._"+Rel.ParentColumns [j] .ColumnName +"+\" and ";
						else
							TempPredicate+=Rel.ChildColumns[j].ColumnName +"=\"+this._"+Rel.ParentColumns [j] .ColumnName ;
					}
				}
				AWriter.WriteLine("		/// <summary>");
				AWriter.WriteLine("		/// 得到对应子表"+Table.TableName+"的数据集合");
				AWriter.WriteLine("		/// </summary>");
				AWriter.WriteLine("		/// <remarks>Example Code Team</remarks>");
				AWriter.WriteLine("		public "+Table.TableName+"[] Get"+Table.TableName+"List()");
				AWriter.WriteLine("		{");
				// For child columns OrderId (int) and Code (string) this emits "select * from Line
				// where OrderId="+this._Id+" and Code='"+(escaped this._Code)+"'".
				AWriter.WriteLine("			return "+Table.TableName+".Get"+Table.TableName+"s(\"select * from "+Table.TableName+" where "+TempPredicate+");");
				AWriter.WriteLine("		}");
			}
			AWriter.WriteLine("		#endregion\r\n");
			bool ObjectPool=ATable.DisplayExpression.Trim()!="";
			//事件处理方法
			AWriter.WriteLine("		#region 处理事件");
			AWriter.WriteLine("		/// <summary>");
			AWriter.WriteLine("		/// 新增对象后,如果存在对象池则自动加入对象池");
			AWriter.WriteLine("		/// </summary>");
			AWriter.WriteLine("		/// <remarks>Example Code Team</remarks>");
			AWriter.WriteLine("		private void AfterNewRow()");
			AWriter.WriteLine("		{");
	
			foreach(DataColumn Col in ATable.PrimaryKey)
				AWriter.WriteLine("			this.Old"+Col.ColumnName+" = this._"+Col.ColumnName+";");

			string PrimaryKeyFilter="";
			foreach(DataColumn Col in ATable.PrimaryKey)
				PrimaryKeyFilter+="this._"+Col.ColumnName+"+\"|\"+";
			if(PrimaryKeyFilter.Trim().Length>5)
				PrimaryKeyFilter=PrimaryKeyFilter.Substring(0,PrimaryKeyFilter.Length-5);
			if(ObjectPool)
			{
				AWriter.WriteLine("			if(!objectPool.Contains((object)("+PrimaryKeyFilter+"))) objectPool.Add((object)("+PrimaryKeyFilter+"),this);");
			}
			AWriter.WriteLine("		}");
			
			AWriter.WriteLine("		/// <summary>");
			AWriter.WriteLine("		/// 更新信息后主键信息跟着更新");
			AWriter.WriteLine("		/// </summary>");
			AWriter.WriteLine("		private void AfterUpdateRow()");
			AWriter.WriteLine("		{");
	
			foreach(DataColumn Col in ATable.PrimaryKey)
				AWriter.WriteLine("			this.Old"+Col.ColumnName+" = this._"+Col.ColumnName+";");

			AWriter.WriteLine("		}");
			if(ObjectPool)
			{
				AWriter.WriteLine("		/// <summary>");
				AWriter.WriteLine("		/// 删除对象后自动从对象池中删除");
				AWriter.WriteLine("		/// </summary>");
				AWriter.WriteLine("		/// <remarks>Example Code Team</remarks>");
				AWriter.WriteLine("		private void AfterDeleteRow()");
				AWriter.WriteLine("		{");
				AWriter.WriteLine("			if(objectPool.Contains((object)("+PrimaryKeyFilter+"))) objectPool.Remove((object)("+PrimaryKeyFilter+"));");
				AWriter.WriteLine("		}");
			}	
			AWriter.WriteLine("		#endregion\r\n");
		}

		/// <summary>
		/// 输出静态函数
		/// </summary>
		/// <param name="AWriter">文件流</param>
		/// <param name="ATable">输出的表</param>
		private void WriteStaticMethod(StreamWriter AWriter,DataTable ATable)
		{
			bool ObjectPool=ATable.DisplayExpression.Trim()!="";
			if(ObjectPool)	
			{
				AWriter.WriteLine("		#region 静态成员");
				AWriter.WriteLine("		/// <summary>");
				AWriter.WriteLine("		/// 针对"+ATable.TableName+"表建立的对象池容器");
				AWriter.WriteLine("		/// </summary>");
				AWriter.WriteLine("		/// <remarks>Example Code Team</remarks>");
				AWriter.WriteLine("		private static System.Collections.Hashtable objectPool = new System.Collections.Hashtable();");
				AWriter.WriteLine("		#endregion\r\n");
			}
			string AcceptParameters="";
			string PkAcceptFilter="";
			// The SQL literal starts here, and each key column adds its condition. Keys Id (int)
			// and Code (string) give "select * from T where Id = "+AId+" and Code = '"+(escaped
			// ACode)+"'".
			string PkFilter="\"select * from "+ATable.TableName+" where ";			

			foreach(DataColumn  DC in ATable.PrimaryKey)
			{
				AcceptParameters+=DC.DataType.ToString().Split('.')[1]+" A"+DC.ColumnName+",";
				PkAcceptFilter+=DC.ColumnName+",";
				if(!(DC.DataType.IsValueType && DC.DataType.ToString()!="System.DateTime"))
				{
					// A column is last when it is the same object as the final entry of
					// PrimaryKey; only the last condition closes the string.
					if(DC==ATable.PrimaryKey[ATable.PrimaryKey .Length-1])
						PkFilter+=DC.ColumnName+" = \'\"+"+LiteralExpression(DC,"A"+DC.ColumnName)+"+\"\'\"";
					else
						PkFilter+=DC.ColumnName+" = \'\"+"+LiteralExpression(DC,"A"+DC.ColumnName)+"+\"\' and ";
				}
				else
				{
					if(DC==ATable.PrimaryKey[ATable.PrimaryKey .Length-1])
						PkFilter+=DC.ColumnName+" = \"+A"+DC.ColumnName;
					else
						PkFilter+=DC.ColumnName+" = \"+A"+DC.ColumnName+"+\" and ";
				}
			}
			// Without a key the literal is closed here, and the lookup matches every row.
			if(ATable.PrimaryKey.Length==0)
				PkFilter+="1=1\"";
			
			if(AcceptParameters.Trim().Length>0)
				AcceptParameters=AcceptParameters.Substring(0,AcceptParameters.Length-1);
			if(PkAcceptFilter.Trim().Length>0)
				PkAcceptFilter=PkAcceptFilter.Substring(0,PkAcceptFilter.Length-1);
			AWriter.WriteLine("		#region 静态方法");

			string PkFilter2="";
			string PkFilter3="";
			foreach(DataColumn DC in ATable.PrimaryKey)
			{
				// PkFilter2 builds the pool key from the method arguments, and PkFilter3 builds it
				// from a loaded object's properties. Both use the same "|" join as the row event
				// handlers, so their keys match.
				PkFilter2+="A"+DC.ColumnName+"+\"|\"+";
				PkFilter3+="obj."+DC.ColumnName+"+\"|\"+";
			}
			if(PkFilter2.Trim().Length>5)
				PkFilter2=PkFilter2.Substring(0,PkFilter2.Length-5);
			if(PkFilter3.Trim().Length>5)
				PkFilter3=PkFilter3.Substring(0,PkFilter3.Length-5);

			if(ObjectPool)	
			{
				AWriter.WriteLine("		/// <summary>");
				AWriter.WriteLine("		/// 刷新对象池对象池");
				AWriter.WriteLine("		/// </summary>");
				AWriter.WriteLine("		/// <remarks>Example Code Team</remarks>");
				AWriter.WriteLine("		public static void RefreshObjectPool()");
				AWriter.WriteLine("		{");
				// Loads every row of the table and adds each one to the pool under its joined key.
				AWriter.WriteLine("			"+ATable.TableName+"[] objs=Get"+ATable.TableName+"s(\"select * from "+ATable.TableName+"\");");
                AWriter.WriteLine("			if(objs==null) return;");
				AWriter.WriteLine("			foreach("+ATable.TableName +" obj in objs)");
				AWriter.WriteLine("			{");
				AWriter.WriteLine("				objectPool.Add((object)("+PkFilter3+"),obj);");
				AWriter.WriteLine("			}");
				AWriter.WriteLine("		}");
				AWriter.WriteLine("		/// <summary>");
				AWriter.WriteLine("		/// 得到对象池中所有"+ATable.TableName+"对象");
				AWriter.WriteLine("		/// </summary>");
				AWriter.WriteLine("		/// <returns>Example Code Team</returns>");
				AWriter.WriteLine("		public static "+ATable.TableName+"[] GetAll"+ATable.TableName+"()");
				AWriter.WriteLine("		{");
				// The generated method returns null for an empty pool rather than an empty array.
				AWriter.WriteLine("			if(objectPool.Count==0) return null;");
				AWriter.WriteLine("			"+ATable.TableName+"[] all = new "+ATable.TableName+"[objectPool.Count];");
				AWriter.WriteLine("			int i=0;");
				AWriter.WriteLine("			foreach(System.Collections.DictionaryEntry dc in objectPool)");
				AWriter.WriteLine("			{");
				AWriter.WriteLine("				all[i] = ("+ATable.TableName +")dc.Value;");
				AWriter.WriteLine("				i++;");
				AWriter.WriteLine("			}");
				AWriter.WriteLine("		return all;");
				AWriter.WriteLine("		}");
			}
			AWriter.WriteLine("		/// <summary>");
			AWriter.WriteLine("		/// 查询某条记录");
			AWriter.WriteLine("		/// </summary>");
			AWriter.WriteLine("		/// <remarks>Example Code Team</remarks>");
			AWriter.WriteLine("		public static "+ATable.TableName+" Get"+ATable.TableName+"("+AcceptParameters+")");
			AWriter.WriteLine("		{");
	
			if(ObjectPool)	
			{
				// A pooled lookup serves the object from the pool when it is there; otherwise it
				// queries, takes the first result and adds it to the pool.
				AWriter.WriteLine("			if(objectPool.Contains((object)("+PkFilter2+"))) return ("+ATable.TableName +")objectPool[(object)("+PkFilter2+")];");
				AWriter.WriteLine("			else");
				AWriter.WriteLine("			{");
				AWriter.WriteLine("				"+ATable.TableName+" obj = "+ATable.TableName+".Get"+ATable.TableName+"s("+PkFilter+")[0];");
				AWriter.WriteLine("				objectPool.Add((object)("+PkFilter2+"),obj);");
				AWriter.WriteLine("				return obj;");
				AWriter.WriteLine("			}");
			}
			else
				AWriter.WriteLine("			return "+ATable.TableName+".Get"+ATable.TableName+"s("+PkFilter+")[0];");
			AWriter.WriteLine("		}");
			AWriter.WriteLine("		/// 输入查询对象,返回若干对象");
			AWriter.WriteLine("		/// </summary>");
			AWriter.WriteLine("		/// <remarks>Example Code Team</remarks>");
			AWriter.WriteLine("		public static "+ATable.TableName+"[] Get"+ATable.TableName+"s("+ATable.TableName+" ARow)");
			AWriter.WriteLine("		{");
			// Query-by-example and raw-SQL lookups both go to generic helpers of the base class,
			// typed with the generated class.
			AWriter.WriteLine("		    return GetTrilobitaRows<"+ATable.TableName+">(ARow);");
			AWriter.WriteLine("		}");
			AWriter.WriteLine("		/// <summary>");
			AWriter.WriteLine("		/// 查询一个查询,返回若干对象,ASQL必须针对该表进行查询");
			AWriter.WriteLine("		/// </summary>");
			AWriter.WriteLine("		/// <remarks>Example Code Team</remarks>");
			AWriter.WriteLine("		public static "+ATable.TableName+"[] Get"+ATable.TableName+"s(string ASQL)");
			AWriter.WriteLine("		{");
			AWriter.WriteLine("		    return GetRowsFromSQL<"+ATable.TableName+">(ASQL);");
			AWriter.WriteLine("		}");			
			AWriter.WriteLine("		#endregion");
		}	
		#endregion
		#endregion
	}
}
