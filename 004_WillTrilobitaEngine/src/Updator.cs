/*
 * Writes a row object back with an UPDATE whose WHERE clause comes from the row's current Keys, so
 * Keys must be set, as Selector and Creator do. Non-auto fields become SET assignments: numeric
 * values are validated and inlined, and text is quoted. Byte arrays are held back and written by a
 * second, parameterised UPDATE. On success Keys is rebuilt from the current key values, so a
 * changed primary key is followed by later calls.
 */
using System;
using System.Reflection;
using System.Data.SqlClient;
using System.Collections;
using System.Globalization;

namespace Will.Trilobita.Engine
{
	internal class Updator:OperatorBase 
	{

		public Updator(DbConnectPool.Connection AConn):base(AConn)
		{
			
		}

		private static string NumericValue(object AValue)
		{
			string s = AValue.ToString();
			double d;
			if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				throw new FormatException("数值字段的值无效:" + s);
			foreach (char c in s)
			{
				if ((c < '0' || c > '9') && "+-.Ee".IndexOf(c) < 0)
					throw new FormatException("数值字段的值无效:" + s);
			}
			return s;
		}


		//添加更新数据信息
		public TrilobitaRow Update(TrilobitaRow ARow)
		{

			Object[] oOjb = ARow.GetType().GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.TableAttribute"), false);
			TableAttribute[] attes = oOjb as TableAttribute[];

			string sql = "update " + attes[0].TableName + " set ";
			// Keys "Id｜7＃Code｜'A'" becomes "Id=7 and Code='A'".
			string kvs = ARow.Keys.Replace("｜", "=");
			string kvss = string.Empty;
			kvs = kvs.Replace("＃", " and ");

			//2007-06-03,主键部分由反射获取
			FieldInfo[] fis = ARow.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			Hashtable hashImg = new Hashtable();

			foreach (FieldInfo fi in fis)
			{
				if (fi.Name.Trim().ToUpper() != "KEYS")
				{

					Object[] oos = fi.GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.FieldAttribute"), false);
					FieldAttribute[] attess = oos as FieldAttribute[];

					if (attess != null && attess.Length > 0)
					{
						string sValue = string.Empty;
						
						if (attess[0].FieldType == "N")
							sValue = NumericValue(DbOperator.GetFieldsValue(fi, ARow));
						else
						{
							object obj = DbOperator.GetFieldsValue(fi, ARow);
							if (obj.GetType().ToString() == "System.Byte[]")
							{
								// "?" marks a byte-array value, which is left out of the first SET
								// list and kept for the second statement.
								sValue = "?";//先放点占位符号
								hashImg.Add(attess[0].FieldName, obj);
							}
							else
								sValue = "'" + obj.ToString().Replace("'", "''") + "'";


						}
						if (sValue != "?")
						{
							// Auto-increment columns are never assigned.
							if (!attess[0].IsAuto)
								sql = sql + attess[0].FieldName + "=" + sValue + ",";
						}
						if (attess[0].IsPK)
						{
							// Collects the new key string, applied only after the update succeeds.
							kvss = kvss + attess[0].FieldName + "｜" + sValue + "＃";
						}
					}
				}
			}



			sql = sql.Substring(0, sql.Length - 1) + " where " + kvs;
			kvss = kvss.TrimEnd('＃');

			SqlCommand com = new SqlCommand(sql, MyConn.Conn, MyConn.MyTrans);
            {
                // Throws when no row matched, e.g. when the key values no longer exist.
                if (com.ExecuteNonQuery() > 0)
                {
                    ARow.Keys = kvss;
                }
                else
                    throw new Exception("更新失败");
            }


			//更新二进制文件
			kvs = ARow.Keys.Replace("｜", "=");
			kvs = kvs.Replace("＃", " and ");
			// Binary fields get one parameter each, e.g. "update T set Photo=@Photo where Id=7",
			// matched against the Keys just refreshed.
			if (hashImg.Count > 0)
			{
				sql = "update " + attes[0].TableName + " set ";

				foreach (System.Collections.DictionaryEntry de in hashImg)
				{
					sql = sql + de.Key.ToString() + "=@" + de.Key + ",";

				}
				sql = sql.Substring(0, sql.Length - 1) + " where " + kvs;

				com.Dispose();
				com = new SqlCommand(sql, MyConn.Conn, MyConn.MyTrans);

				foreach (System.Collections.DictionaryEntry de in hashImg)
				{
                    com.Parameters.AddWithValue("@" + de.Key.ToString(), de.Value);

				}
				// The table's object pool is cleared only in this branch.
				if (com.ExecuteNonQuery() > 0)
				{
					ARow.Keys = kvss;
					//清空缓存
					DbOperator.ClearObjPool(attes[0].TableName);
				}
                else
                    throw new Exception("更新失败");
			}
			com.Dispose();


			return ARow;
		}

		//批量更新数据信息
		public TrilobitaRow[] Update(TrilobitaRow[] ARows)
		{
			// Stops at the first failing row; earlier rows stay updated unless the caller's
			// transaction rolls back.
			ArrayList list = new ArrayList();

			foreach (TrilobitaRow row in ARows)
			{
				list.Add(Update(row));
			}
			TrilobitaRow[] outrows = new TrilobitaRow[list.Count];

			for (int i = 0; i < outrows.Length; i++)
			{
				outrows[i] = (TrilobitaRow)list[i];
			}



			return outrows;
		}

		/// <summary>
		/// Returns the affected-row count.
		/// </summary>
		public int Update(String ASQL)
		{
			return MyConn.ExecuteNoQuery(ASQL);
		}

	}
}
