/*
 * Prepares a query so callers can append " and ..." conditions: every "--" is removed, then "where
 * 1=1" is ensured.
 */
using System;
using System.Text.RegularExpressions;

namespace Will.Trilobita.Engine
{
	/// <summary>
	/// SQL语句构造类，处理开始追加SQL语句的WHERE 1=1分句，处理注入安全性等
	/// </summary>
	public class SQLHelper
	{
		/// <summary>
		/// 处理SQL语句
		/// </summary>
		/// <param name="ASQL">要处理的SQL语句</param>
		/// <returns></returns>
		public static string ProcessingSQL(string ASQL)
		{
			if (ASQL.Trim() == "") return ASQL;

			//处理SQL注入漏洞
			try
			{
				ASQL = ASQL.Replace("--", "");
			}
			catch { }

			if (ASQL.IndexOf("where 1=1") < 0)
			{
				//只在第一个独立的where之后追加，保留原大小写
				Match pos = Regex.Match(ASQL, @"\bwhere\b", RegexOptions.IgnoreCase);
				if (pos.Index > 0)
				{
					// Inserts after the first whole-word WHERE in any case, e.g. "select * from T
					// WHERE a=1" becomes "select * from T WHERE 1=1 and  a=1".
					ASQL = ASQL.Insert(pos.Index + 5, " 1=1 and ");
				}
				else
				{
					ASQL = ASQL + " where 1=1 ";
				}
			}

			return ASQL;
		}
	}
}
