/*
 * Deletes rows described by a row object, or runs a raw delete statement, on the pooled connection
 * held by OperatorBase. A non-empty Keys string on the row becomes the WHERE clause. Otherwise the
 * clause is built by reflection from public FieldAttribute fields. Delete matches only primary-key
 * fields, while DeleteRows matches every field with a non-empty, non-zero value, so it can remove
 * many rows. Both clear the table's object pool.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Will.Trilobita.Engine
{
	internal class Deletor:OperatorBase 
	{
		public Deletor(DbConnectPool.Connection AConn):base(AConn)
		{
			
		}

		/// <summary>
		/// Accepts only invariant-culture numbers made of digits, sign, dot and E/e; anything else
		/// throws FormatException.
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

		//删除指定行
		public void Delete(TrilobitaRow ARow)
		{
			Object[] oOjb = ARow.GetType().GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.TableAttribute"), false);
			TableAttribute[] attes = oOjb as TableAttribute[];


			// T-SQL accepts "delete Table" without FROM.
			string sql = "delete " + attes[0].TableName + " where ";

			if (ARow.Keys.Trim() != "")
			{

				// Keys "Id｜5＃Code｜'A'" becomes "delete T where Id=5 and Code='A'".
				sql = sql + ARow.Keys.Replace("｜", "=");
				sql = sql.Replace("＃", " and ");
			}
			else
			{

				//2007-06-03,主键部分由反射获取
				sql = sql + " 1=1";

				// Only public instance fields are searched for key attributes here.
				FieldInfo[] fis = ARow.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
				foreach (FieldInfo fi in fis)
				{
					System.Object[] oos = fi.GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.FieldAttribute"), false);
					FieldAttribute[] attes2 = oos as FieldAttribute[];

					if (attes2 != null && attes2.Length > 0)
					{
						if (attes2[0].IsPK)
						{
                            sql = sql + " and " + attes2[0].FieldName + "=" + ((attes2[0].FieldType.Trim() == "N") ? NumericValue(DbOperator.GetFieldsValue(fi, ARow)) : "'" + DbOperator.GetFieldsValue(fi, ARow).ToString().Replace("'", "''") + "'");
						}

					}
				}
			}

			// Deleting zero rows does not raise an error.
			if (MyConn.ExecuteNoQuery(sql) < 0)
				throw new Exception("删除失败");


			//清掉所有删除对象的Pool

			DbOperator.ClearObjPool(attes[0].TableName);





		}




		/// <summary>
		/// With empty Keys, a row with Dept=3 and an empty Name gives "where 1=1 and Dept=3". If no
		/// field is set, the clause stays 1=1 and the whole table is cleared.
		/// </summary>
		public void DeleteRows(TrilobitaRow ARow)
		{
			Object[] oOjb = ARow.GetType().GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.TableAttribute"), false);
			TableAttribute[] attes = oOjb as TableAttribute[];


			string sql = "delete " + attes[0].TableName + " where ";

			if (ARow.Keys.Trim() != "")
			{

				sql = sql + ARow.Keys.Replace("｜", "=");
				sql = sql.Replace("＃", " and ");
			}
			else
			{

				//2007-06-03,主键部分由反射获取
				sql = sql + " 1=1";

				FieldInfo[] fis = ARow.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
				foreach (FieldInfo fi in fis)
				{
					System.Object[] oos = fi.GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.FieldAttribute"), false);
					FieldAttribute[] attes2 = oos as FieldAttribute[];

					if (attes2 != null && attes2.Length > 0)
					{
						string fval = "";
						// A null field makes ToString throw; the empty catch leaves fval empty, so
						// that field is skipped.
						try
						{
							fval = DbOperator.GetFieldsValue(fi, ARow).ToString().Trim();
						}
						catch
						{
						}

						// "0" counts as unset, so a numeric column is never matched against zero.
						if (fval != "" && fval != "0")
						{
							sql = sql + " and " + attes2[0].FieldName + "=" + ((attes2[0].FieldType.Trim() == "N") ? NumericValue(fval) : "'" + fval.Replace("'", "''") + "'");
						}

					}
				}
			}

			if (MyConn.ExecuteNoQuery(sql) < 0)
				throw new Exception("删除失败");


			//清掉所有删除对象的Pool

			DbOperator.ClearObjPool(attes[0].TableName);





		}





		/// <summary>
		/// Runs the statement as given and leaves the object pool untouched.
		/// </summary>
		public void Delete(String ASQL)
		{
			if (MyConn.ExecuteNoQuery(ASQL) < 0)
				throw new Exception("删除失败");

		}


	}
}
