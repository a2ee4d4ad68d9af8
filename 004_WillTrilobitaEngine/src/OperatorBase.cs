namespace Will.Trilobita.Engine
{
    /// <summary>
    /// 数据访问者基类
    /// </summary>
    internal class OperatorBase
    {
        /// <summary>
        /// 连接对象
        /// </summary>
        protected DbConnectPool.Connection MyConn = null;
        /// <summary>
        /// 数据访问者构造器
        /// </summary>
        /// <param name="AConn">连接对象</param>
        internal OperatorBase(DbConnectPool.Connection AConn)
        {
            // Operators share the caller's connection, so work done on it can belong to one
            // transaction.
            MyConn = AConn;
        }
    }
}
