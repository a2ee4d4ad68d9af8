namespace Will.Trilobita.Builder
{
    /// <summary>
    /// 数据库类型( MSSql、Orcale 、Db2 )
    /// </summary>
    public enum DbType
    {
        /// <summary>
        /// SqlServer
        /// </summary>
        MSSql,
        /// <summary>
        /// Oracle
        /// </summary>
        Orcale,
        /// <summary>
        /// Db2
        /// </summary>
        Db2
    }
}
