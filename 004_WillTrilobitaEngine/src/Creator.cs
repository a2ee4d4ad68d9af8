/*
 * Builds and runs an INSERT for a row object, on the connection and transaction held by
 * OperatorBase. The target table comes from the row class's TableAttribute and the columns from
 * its FieldAttribute-marked fields. Numeric fields are checked by NumericValue and written inline,
 * text is quoted with doubled apostrophes, and byte arrays become named Image parameters. After
 * the insert, an auto-increment field is filled from SCOPE_IDENTITY(), the Keys string is rebuilt,
 * and the table's object pool is cleared.
 */
using System;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Globalization;

namespace Will.Trilobita.Engine
{
	internal class Creator:OperatorBase 
	{
		public Creator(DbConnectPool.Connection AConn):base(AConn)
		{
			
		}

		/// <summary>
		/// Returns the value's text unchanged only if it parses as an invariant-culture float and
		/// contains nothing but digits, sign, dot and E/e. For example "1.5e3" passes, while
		/// "1,000", " 5" or "NaN" throw FormatException. The character scan is needed because
		/// TryParse alone accepts surrounding whitespace and NaN.
		/// </summary>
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


		//添加新增数据信息
		public TrilobitaRow CreateRow(TrilobitaRow ARow)
		{

			// The row class must carry a TableAttribute, because attes[0] is read without a check.
			Object[] oOjb = ARow.GetType().GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.TableAttribute"), false);
			TableAttribute[] attes = oOjb as TableAttribute[];


			string sql = "Insert into " + attes[0].TableName + " ";
			string fields = string.Empty;
			string values = string.Empty;
			string kvs = string.Empty;

			//2007-06-03，在一次循环中完成。
			FieldInfo[] fis = ARow.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);


			// Holds the auto-increment field; if several fields are marked IsAuto, the last one
			// seen is kept.
			FieldInfo autoID = null;

			Hashtable hashImg = new Hashtable();

			foreach (FieldInfo fi in fis)
			{

				// The Keys member itself is skipped, so it is never written as a column.
				if (fi.Name.Trim().ToUpper() != "KEYS")
				{

					Object[] oos = fi.GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.FieldAttribute"), false);
					FieldAttribute[] attess = oos as FieldAttribute[];

					if (attess != null && attess.Length > 0)
					{
						string sValue = string.Empty;

						// "N" fields go in unquoted after validation. Other values are quoted,
						// except byte arrays, which become @FieldName placeholders bound later as
						// Image parameters.
						if (attess[0].FieldType == "N")
							sValue = NumericValue(DbOperator.GetFieldsValue(fi, ARow));
						else
						{
							object obj = DbOperator.GetFieldsValue(fi, ARow);
							if (obj.GetType().ToString() == "System.Byte[]")
							{
								sValue = "@" + attess[0].FieldName;
								// Hashtable.Add throws on a duplicate key, so two byte-array
								// fields with the same FieldName fail here.
								hashImg.Add("@" + attess[0].FieldName, obj);
							}
							else
								sValue = "'" + (DbOperator.GetFieldsValue(fi, ARow) + "").Replace("'", "''") + "'";
						}


						// Auto-increment columns are left out so the database assigns them.
						if (!attess[0].IsAuto)
						{
							fields = fields + attess[0].FieldName + ",";
							values = values + sValue + ",";
						}

						if (attess[0].IsPK && !attess[0].IsAuto)
						{
							// Keys holds each key column as Name｜Value, joined by ＃, e.g.
							// Id｜5＃Code｜'A'. Deletor and Updator turn ｜ into = and ＃ into " and "
							// to get a WHERE clause.
							kvs = kvs + attess[0].FieldName + "｜" + sValue + "＃";
						}
						if (attess[0].IsAuto)
						{
							try
							{
								autoID = fi;
							}
							catch
							{
							}
						}
					}
				}
			}


			// Substring drops the trailing comma; if no field was collected, Length - 1 is -1 and
			// Substring throws.
			sql = sql + "(" + fields.Substring(0, fields.Length - 1) + ")values(" + values.Substring(0, values.Length - 1) + ")";

			SqlCommand com = new SqlCommand(sql, MyConn.Conn, MyConn.MyTrans);
			if (hashImg.Count > 0)
			{
				foreach (System.Collections.DictionaryEntry de in hashImg)
				{
					SqlParameter sp = new SqlParameter(de.Key.ToString(), SqlDbType.Image);
					sp.Value = de.Value;
					com.Parameters.Add(sp);
				}
			}

			// Zero affected rows counts as failure.
			if (com.ExecuteNonQuery() == 0)
			{
				throw new Exception("新增失败");
			}



			//data of auto serial
			if (autoID != null)
			{
				try
				{

					// SCOPE_IDENTITY() returns the identity made in the current scope, so it must
					// run on this same connection right after the insert.
					string sqlSelectID = "SELECT SCOPE_IDENTITY()";

					object objSID = MyConn.ExecuteScalar(sqlSelectID);

					// The identity arrives as a decimal such as 42 and is parsed to int; any
					// exception here is only printed to the console.
					if (objSID != null) autoID.SetValue(ARow, int.Parse(objSID.ToString()));


					Object[] oos = autoID.GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.FieldAttribute"), false);
					FieldAttribute[] attess = oos as FieldAttribute[];

					if (attess[0].IsPK)
					{
						kvs = kvs + attess[0].FieldName + "｜" + objSID.ToString() + "＃";
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);

				}
			}

			// TrimEnd removes the final ＃ separator.
			ARow.Keys = kvs.TrimEnd('＃');

			// Drops cached objects of this table so later reads see the new row.
			DbOperator.ClearObjPool(attes[0].TableName);

			return ARow;
		}


		
	}
}
