using System.Data.SqlClient;


namespace Will.Trilobita.Engine
{
	internal class OperatorBase
	{

		internal DbConnectPool.Connection MyConn;

		public OperatorBase(DbConnectPool.Connection AConn)
		{
			MyConn = AConn;
		}
	}
}
