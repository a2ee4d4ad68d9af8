/*
 * Turns query results into row objects. Both mapping overloads create a row per record with status
 * None and copy each non-null column into the field named "_" plus the column name, matched
 * case-insensitively. They then rebuild each row's Keys from its non-public primary-key fields in
 * the Name｜Value＃ format that Updator and Deletor read. The generic overload returns null for an
 * empty result, the Type overload an empty array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;

namespace Will.Trilobita.Engine
{
	internal class Selector:OperatorBase
	{
		public Selector(DbConnectPool.Connection AConn):base(AConn)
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


		/// <summary>
		/// T needs a public parameterless constructor.
		/// </summary>
		public T[] GetTrilobitaRows<T>(String ASQL) where T : TrilobitaRow, new()
		{
			string sql = ASQL;

			List<T> rowsList = new List<T>();

			T[] rows = null;
			using (SqlDataReader reader = MyConn.ExcuteReader(sql))
			{

				if (reader == null) return null;

				while (reader.Read())
				{

					T row = new T();
					// Sets the _Status field straight through reflection.
					typeof(TrilobitaRow)
						.GetField("_Status", (BindingFlags.SetField | BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.SetProperty))
						.SetValue(row, WillStatus.None);

					for (int i = 0; i < reader.FieldCount; i++)
					{

						if (!(reader[i] is DBNull))
						{
							try
							{
								// A column "Name" fills field "_Name"; a missing field or type
								// mismatch throws and is only written to the console.
								typeof(T).GetField(("_" + reader.GetName(i)), (BindingFlags.SetField | BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.SetProperty))
										.SetValue(row, reader[i]);

							}
							catch (Exception ex)
							{
								Console.Write(ex.Message);
							}
						}
					}

					rowsList.Add(row);
				}
                reader.Dispose();
			}

			if (rowsList.Count == 0)
			{
				rows = null;
			}
			else
			{
				rows = rowsList.ToArray();

				//2007-03-06,主键部分由反射获取
				foreach (T row in rows)
				{

					String strKeys = string.Empty;

					// Only non-public fields are scanned, so key attributes must sit on private
					// fields.
					FieldInfo[] fis = row.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance);


					foreach (FieldInfo fi in fis)
					{
		

						if (fi.Name.Trim().ToUpper() != "KEYS")
						{

							System.Object[] oos = fi.GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.FieldAttribute"), false);
							FieldAttribute[] attes = oos as FieldAttribute[];

							if (attes != null && attes.Length > 0)
							{

								if (attes[0].IsPK)
								{
									string sValue = string.Empty;

									if (attes[0].FieldType == "N")
									{
										sValue = NumericValue(DbOperator.GetFieldsValue(fi, row));
									}
									else
									{
										sValue = "'" + (DbOperator.GetFieldsValue(fi, row) + "").Replace("'", "''") + "'";
									}

									sql = sql + attes[0].FieldName + "=" + sValue + ",";
									// A key field Id holding 7 gives "Id｜7"; two keys give
									// "Id｜7＃Code｜'A'".
									strKeys = strKeys + attes[0].FieldName + "｜" + sValue + "＃";
								}
							}
						}
					}


					row.Keys = strKeys.TrimEnd('＃');

				}

                return rows;
            }

            return null;
        }

        
		//转换数据到数据行类型
		public TrilobitaRow[] GetTrilobitaRows(Type ATableType, String ASQL)
		{
			string sql = ASQL;

			// The finally below closes this reader even if mapping throws.
			SqlDataReader reader = MyConn.ExcuteReader(sql);

			if (reader == null) return null;

			ArrayList rowList = new ArrayList();

			try
			{
				while (reader.Read())
				{
					// Creates the instance by name from the type's own assembly, which needs a
					// public parameterless constructor.
					System.Object row = ATableType.Assembly.CreateInstance(ATableType.ToString());
					((TrilobitaRow)row).Status = WillStatus.None;

					for (int i = 0; i < reader.FieldCount; i++)
					{
						if (!(reader[i] is DBNull))
						{
							try
							{
								ATableType.GetField("_" + reader.GetName(i)
									, (BindingFlags.SetField | BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.SetProperty))
									.SetValue(row, reader[i]);
							}
							catch
							{
							}
						}
					}

					rowList.Add(row);
				}

			}
			finally
			{
				reader.Close();
			}

			// An empty result gives an empty array here.
			if (rowList.Count == 0) return new TrilobitaRow[0];


			TrilobitaRow[] rows = new TrilobitaRow[rowList.Count];

			for (int i = 0; i < rows.Length; i++)
			{
				rows[i] = (TrilobitaRow)rowList[i];
			}

			//2007-03-06,主键部分由反射获取
			foreach (TrilobitaRow row in rows)
			{

				string strKeys = string.Empty;

				FieldInfo[] fis = row.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance);


				foreach (FieldInfo fi in fis)
				{
					if (fi.Name.Trim().ToUpper() != "KEYS")
					{

						Object[] oos = fi.GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.FieldAttribute"), false);
						FieldAttribute[] attes = oos as FieldAttribute[];

						if (attes != null && attes.Length > 0)
						{

							if (attes[0].IsPK)
							{
								string sValue = string.Empty;

								if (attes[0].FieldType == "N")
									sValue = NumericValue(DbOperator.GetFieldsValue(fi, row));
								else
									sValue = "'" + (DbOperator.GetFieldsValue(fi, row) + "").Replace("'", "''") + "'";

								sql = sql + attes[0].FieldName + "=" + sValue + ",";
								strKeys = strKeys + attes[0].FieldName + "｜" + sValue + "＃";
							}
						}
					}
				}


				row.Keys = strKeys.TrimEnd('＃');

			}

			return rows;

		}

        /// <summary>
        /// 获取执行SQL的SqlDataReader
        /// </summary>
        /// <param name="ASQL"></param>
        /// <returns></returns>
        public SqlDataReader GetTrilobitaRows(String ASQL)
        {
            // The caller owns the reader and must close it.
            return MyConn.ExcuteReader(ASQL);
        }
    }
}
