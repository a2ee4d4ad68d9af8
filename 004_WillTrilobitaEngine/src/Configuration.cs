namespace Will.Trilobita.Engine
{
	/// <summary>
	/// 系统配置类
	/// </summary>
	public class Configuration
	{

		/// <summary>
		/// Default namespace for table classes until SetBaseNameSpace replaces it.
		/// </summary>
		internal static string NameSpace = "Will.ORMaper";

		/// <summary>
		/// 设置表类所在的命名空间
		/// </summary>
		/// <param name="ANameSpace">命名空间string</param>
		public static void SetBaseNameSpace(string ANameSpace)
		{
			NameSpace = ANameSpace;
		}

		/// <summary>
		/// 设置数据连接字符串
		/// </summary>
		/// <param name="ADbConn">数据库连接字符串</param>
		public static void SetDbConnString(string ADbConn)
		{
			// Pooled connections compare against this string on their next ReStart and reopen with
			// the new one.
			DbConnectPool.ConnectString = ADbConn;
		}
		
	}
}
