/*
 * Maps TrilobitaRow subclasses to database tables through reflection and runs their reads and
 * writes on connections taken from DbConnectPool. An instance holds one pooled connection and
 * hands it to a Selector, Updator, Deletor and Creator. A caller can then begin a transaction,
 * work through those operators, commit or roll back on that one connection, and finally dispose.
 * Static methods that reach the database take a connection for that one call and release it
 * afterwards, except the overload that returns a SqlDataReader. Whole-table reads for tables whose
 * TableAttribute sets ObjectPool are cached in a shared table keyed by table name. Key and example
 * lookups on such tables filter that cache in memory instead of querying.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace Will.Trilobita.Engine
{
    /// <summary>
    /// Trilobita数据库操作者
    /// </summary>
    internal class DbOperator : IDisposable
    {
        /// <summary>
        /// Single pooled connection shared by all four operators below; it is released only through
        /// Dispose, so every instance has to be disposed.
        /// </summary>
        private DbConnectPool.Connection MyConn;
        private Selector _Selector;
        private Updator _Updator;
        private Deletor _Deletor;
        private Creator _Creator;


        /// <summary>
        /// 构造数据库操作对象
        /// </summary>
        public DbOperator()
        {
            // The connection is taken first because each operator is constructed around it.
            // Sharing it is what lets BeginTrans, Commit and RollBack cover work done through any
            // of the four.
            MyConn = DbConnectPool.Instance.GetConnection();
            _Selector = new Selector(MyConn);
            _Updator = new Updator(MyConn);
            _Deletor = new Deletor(MyConn);
            _Creator = new Creator(MyConn);
        }

        /// <summary>
        /// 创建者
        /// </summary>
        public Creator Creator 
        {
            get {return _Creator;}
        }

        /// <summary>
        /// 更新者
        /// </summary>
        public Updator Updator
        {
            get { return _Updator; }
        }

        /// <summary>
        /// 选择者
        /// </summary>
        public Selector Selector
        {
            get { return _Selector; }
        }

        /// <summary>
        /// 删除者
        /// </summary>
        public Deletor Deletor
        {
            get { return _Deletor; }
        }

        /// <summary>
        /// 开始事务处理
        /// </summary>
        public void BeginTrans()
        {
            // Call this before using the operators when their work should be atomic; the
            // transaction lives on the shared connection, so it spans Creator, Updator, Selector
            // and Deletor calls alike until Commit or RollBack.
            MyConn.BeginTrans();
        }

        /// <summary>
        /// 提交
        /// </summary>
        public void Commit()
        {
            MyConn.Commit();
        }

        /// <summary>
        /// 进行回滚操作
        /// </summary>
        public void RollBack()
        {
            MyConn.RollBack();
        }

        /// <summary>
        /// 资源回收
        /// </summary>
        public void Dispose()
        {
            // Only closes the shared connection; Commit or RollBack has to be called before this
            // when a transaction was begun.
            this.MyConn.Close();
        }


        /// <summary>
        /// 缓存管理
        /// </summary>
        internal static Hashtable ObjPools = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// 清除对象池
        /// </summary>
        /// <param name="ATableName">表名</param>
        internal static void ClearObjPool(string ATableName)
        {
            // Removing the entry makes the next GetAllRows for that table query the database
            // again. The key is the TableAttribute table name, and a name that is not cached is
            // ignored.
            if (ObjPools.Contains(ATableName))
                ObjPools.Remove(ATableName);
        }


        /// <summary>
        /// 执行SQL语句以获取Trilobita对象数组
        /// </summary>
        /// <param name="ATableType">对象所对应的数据表类型</param>
        /// <param name="ASQL">欲执行的SQL语句</param>
        public static TrilobitaRow[] GetTrilobitaRows(Type ATableType, string ASQL)
        {
            // Uses a connection of its own for this one query; the using block releases it after
            // the selector has built the row array.
            using (DbConnectPool.Connection Conn = DbConnectPool.Instance.GetConnection())
            {
                Selector Sel = new Selector(Conn);
                TrilobitaRow[] RArr = Sel.GetTrilobitaRows(ATableType, ASQL);
                return RArr;
            }
        }

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <typeparam name="T">TrilobitaRow类型</typeparam>
        /// <param name="ASQL">欲执行的SQL语句</param>
        /// <returns>对象</returns>
        public static T[] GetTrilobitaRows<T>(string ASQL) where T : TrilobitaRow, new()
        {
            // Same as the Type overload, but the selector builds rows of T directly, so callers
            // get a typed array without casting.
            using (DbConnectPool.Connection Conn = DbConnectPool.Instance.GetConnection())
            {
                Selector Sel = new Selector(Conn);
                T[] RArr = Sel.GetTrilobitaRows<T>(ASQL);
                return RArr;
            }
        }

        /// <summary>
        /// 取得全部记录
        /// </summary>
        /// <param name="ATableType">数据表类型</param>
        /// <param name="AIsRefresh">是否强行调行刷新</param>
        /// <returns>数组结果</returns>
        public static TrilobitaRow[] GetAllRows(Type ATableType, bool AIsRefresh)
        {
            // Reads the table mapping from the row type. Index 0 assumes the type carries a
            // TableAttribute; a type without one fails with an index error where the array is
            // first indexed.
            TableAttribute[] TabAttrArray = (TableAttribute[])(ATableType.GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.TableAttribute"), false));

            // A forced refresh drops the cached array first, so the check below misses the cache
            // and the table is read again and, if pooled, stored again.
            if (AIsRefresh)
                if (ObjPools.Contains(TabAttrArray[0].TableName))
                    ObjPools.Remove(TabAttrArray[0].TableName);

            // The cache is used only when the table opts into pooling and an entry exists; for a
            // table with ObjectPool false, every call queries the database.
            if (!(TabAttrArray[0].ObjectPool && ObjPools.Contains(TabAttrArray[0].TableName)))
            {
                
                string ASQL = "select * from " + TabAttrArray[0].TableName;
                TrilobitaRow[] RArr = GetTrilobitaRows(ATableType, ASQL);

                // Stores the array itself, so later callers receive this same array instance and
                // the same row objects.
                if (TabAttrArray[0].ObjectPool)
                    ObjPools[TabAttrArray[0].TableName] = RArr;

                return RArr;
            }
            else
                return (TrilobitaRow[])ObjPools[TabAttrArray[0].TableName];
        }

        /// <summary>
        /// 取得全部记录
        /// </summary>
        /// <typeparam name="T">数据表类型</typeparam>
        /// <returns>数组结果</returns>
        public static T[] GetAllRows<T>()where T:TrilobitaRow,new()
        {
            TableAttribute[] TabAttrArray = (TableAttribute[])(typeof(T).GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.TableAttribute"), false));

            if (!(TabAttrArray[0].ObjectPool && ObjPools.Contains(TabAttrArray[0].TableName)))
            {

                // This overload has no refresh flag; a pooled entry can only be dropped through
                // ClearObjPool or a refreshing call to another overload.
                string ASQL = "select * from " + TabAttrArray[0].TableName;
                T[] RArr = GetTrilobitaRows<T>(ASQL);

                // The stored value is the T[] built here, so the non-generic overloads can read it
                // back as TrilobitaRow[] through array covariance.
                if (TabAttrArray[0].ObjectPool)
                    ObjPools[TabAttrArray[0].TableName] = RArr;

                return RArr;
            }
            else
                return (T[])ObjPools[TabAttrArray[0].TableName];
        }

        /// <summary>
        /// 按排序取得全部记录
        /// </summary>
        /// <param name="ATableType">对象所对应的数据表类型</param>
        /// <param name="AIsRefresh">是否强行刷新缓存</param>
        /// <param name="AOrder">排序子句</param>
        /// <returns>数组结果</returns>
        public static TrilobitaRow[] GetAllRows(Type ATableType, bool AIsRefresh, string AOrder)
        {
            TableAttribute[] TabAttrArray = (TableAttribute[])(ATableType.GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.TableAttribute"), false));

            //缓存中的记录可能是别的顺序，有排序子句时总是重新读取
            if (AIsRefresh || AOrder.Trim() != "")
                if (ObjPools.Contains(TabAttrArray[0].TableName))
                    ObjPools.Remove(TabAttrArray[0].TableName); 

            // With a non-blank order clause the entry was just removed, so a pooled table is
            // re-read in that order and the cache is replaced by the sorted array. Only a blank
            // order with no refresh can hit the cache.
            if (!(TabAttrArray[0].ObjectPool && ObjPools.Contains(TabAttrArray[0].TableName)))
            {
                // The order clause is appended as given, e.g. AOrder "Name desc" on table T gives
                // "select * from T order by Name desc".
                string ASQL = "select * from " + TabAttrArray[0].TableName + " order by " + AOrder;
                TrilobitaRow[] RArr = GetTrilobitaRows(ATableType, ASQL);

                if (TabAttrArray[0].ObjectPool)
                    ObjPools[TabAttrArray[0].TableName] = RArr;

                return RArr;
            }
            else
                return (TrilobitaRow[])ObjPools[TabAttrArray[0].TableName];
        }

        /// <summary>
        /// 根据主键取得单个记录
        /// </summary>
        /// <param name="ARow">带有主键值的Trilobita对象</param>
        public static TrilobitaRow GetSingleRow(TrilobitaRow ARow)
        {

            TableAttribute[] TabAttrArray = (TableAttribute[])(ARow.GetType().GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.TableAttribute"), false));

            // For a pooled table the key lookup is answered from the cached whole-table array,
            // loading it on a miss, instead of running a keyed query.
            if (TabAttrArray[0].ObjectPool)
            {
                TrilobitaRow[] aRs = GetAllRows(ARow.GetType(), false);

                if (aRs == null)
                    return null;

                // Copies the rows into a list so that each key field can replace it with a
                // narrower list without touching the cached array.
                System.Collections.ArrayList Rs = new System.Collections.ArrayList();
                foreach (TrilobitaRow Obj in aRs)
                    Rs.Add(Obj);

                // Every instance field is inspected, private ones included, so mapping attributes
                // on non-public fields are found too.
                FieldInfo[] FInfoArray = ARow.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (FieldInfo FInfo in FInfoArray)
                {
                    System.Collections.ArrayList AList = new System.Collections.ArrayList();
                    FieldAttribute[] FAttrArray = (FieldAttribute[])(FInfo.GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.FieldAttribute"), false));

                    if (!(FAttrArray == null || FAttrArray.Length <= 0))
                    {
                        // Only key fields filter; other mapped fields are ignored even when set.
                        if (!(FAttrArray[0].IsPK))
                            continue;
                        foreach (TrilobitaRow ORow in Rs)
                        {
                            // Values are compared as trimmed strings from GetFieldsValue, so an
                            // int key 5 on the probe matches a cached row whose key field renders
                            // as "5".
                            if (GetFieldsValue(FInfo,ARow).ToString().Trim() == GetFieldsValue(FInfo, ORow).ToString().Trim())
                            {
                                AList.Add(ORow);
                            }
                        }
                        // Each key field narrows the survivors further: with key fields A and B,
                        // 10 cached rows, 3 having A = 1 and one of those having B = 2, the list
                        // goes from 10 to 3 to 1. An empty result at any key ends the search with
                        // null.
                        if (AList.Count == 0)
                            return null;
                        else
                            Rs = AList;
                    }
                }
                // With several survivors, the first in cache order is returned.
                if (Rs.Count > 0)
                    return (TrilobitaRow)Rs[0];
                return null;
             }

            // Non-pooled tables are read with a query that holds one equality test per key field.
            string ASQL = "select * from " + TabAttrArray[0].TableName + " where 1=1";

            // select * from table where 1=1
            FieldInfo[] FInfoArray1 = ARow.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (FieldInfo FInfo in FInfoArray1)
            {
                FieldAttribute[] FAttrArray = (FieldAttribute[])(FInfo.GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.FieldAttribute"), false));

                if (FAttrArray != null && FAttrArray.Length > 0)
                {
                    if (FAttrArray[0].IsPK)
                    {
                        // ToSqlLiteral decides the quoting from the field type. A key Id of type
                        // "N" with value 42 adds " and Id=42", while a "C" key Code with value O'B
                        // adds " and Code='O''B'".
                        ASQL = ASQL + " and " + FAttrArray[0].FieldName + "=" + ToSqlLiteral(FAttrArray[0], GetFieldsValue(FInfo,ARow).ToString());
                    }
                }
            }

            TrilobitaRow[] Rows = GetTrilobitaRows(ARow.GetType(), ASQL);

            // Only the first returned row is used; a null result from the selector gives null.
            if (Rows != null)
                ARow = Rows[0];
            else
                ARow = null;
            return ARow;
        }


        /// <summary>
        /// 根据非主键取得记录
        /// </summary>
        /// <param name="ARow">Trilobita对象</param>
        public static TrilobitaRow[] GetTrilobitaRows(TrilobitaRow ARow)
        {
            TableAttribute[] TabAttrArray = (TableAttribute[])(ARow.GetType().GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.TableAttribute"), false));

            // Query by example: for a pooled table the filtering runs over the cached whole-table
            // array, otherwise over a built where clause. In both paths every mapped field with a
            // set value becomes an equality filter, whether it is a key or not.
            if (TabAttrArray[0].ObjectPool)
            {
                TrilobitaRow[] aRs = GetAllRows(ARow.GetType(), false);

                if (aRs == null)
                    return null;

                System.Collections.ArrayList Rs = new System.Collections.ArrayList();
                foreach (TrilobitaRow Obj in aRs)
                    Rs.Add(Obj);

                FieldInfo[] FInfoArray = ARow.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (FieldInfo FInfo in FInfoArray)
                {
                    System.Collections.ArrayList AList = new System.Collections.ArrayList();
                    FieldAttribute[] FAttrArray = (FieldAttribute[])(FInfo.GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.FieldAttribute"), false));

                    if (!(FAttrArray == null || FAttrArray.Length <= 0))
                    {
                        string FieldValue = "";
                        // A field that cannot be read or rendered is treated as empty, so it is
                        // skipped rather than failing the lookup.
                        try
                        {
                            FieldValue = GetFieldsValue(FInfo, ARow).ToString().Trim();
                        }
                        catch { }
                        // An empty or "0" rendering means not set. Null values, empty strings,
                        // DateTime.MinValue, false booleans and numeric zero therefore never
                        // filter, and those values cannot be searched for this way.
                        if (FieldValue == "" || FieldValue=="0")
                            continue;
                        foreach (TrilobitaRow ORow in Rs)
                        {
                            if (FieldValue == GetFieldsValue(FInfo, ORow).ToString().Trim())
                            {
                                AList.Add(ORow);
                            }
                        }
                        // As with key lookup, each set field narrows the list, and any field with
                        // no match returns null rather than an empty array.
                        if (AList.Count == 0)
                            return null;
                        else
                            Rs = AList;
                    }
                }

                // Converts the surviving list back to an array; when no field was set, this is
                // every cached row.
                TrilobitaRow[] Rows = new TrilobitaRow[Rs.Count];
                for (int Index = 0; Index < Rs.Count; Index ++)
                    Rows[Index] = (TrilobitaRow)Rs[Index];
                return Rows;

            }

            string ASQL="select * from " + TabAttrArray[0].TableName + " where 1=1";

            // select * from table where 1=1
            FieldInfo[] FInfoArray1 = ARow.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (FieldInfo FInfo in FInfoArray1)
            {
                FieldAttribute[] FAttrArray = (FieldAttribute[])(FInfo.GetCustomAttributes(Type.GetType("Will.Trilobita.Engine.FieldAttribute"), false));

                if (FAttrArray != null && FAttrArray.Length > 0)
                {
                    string FieldValue = "";
                    try
                    {
                        FieldValue = GetFieldsValue(FInfo, ARow).ToString().Trim();
                    }
                    catch { }
                    // Same not-set rule as the pooled path, so both paths filter on the same
                    // fields; e.g. a "C" field Name "Ann" with Age 0 yields " where 1=1 and
                    // Name='Ann'".
                    if (FieldValue != "" && FieldValue!="0")
                    {
                        ASQL = ASQL + " and " + FAttrArray[0].FieldName + "=" + ToSqlLiteral(FAttrArray[0], FieldValue);
                    }
                }
            }

            // Returns whatever the selector yields for the built query, without consulting or
            // filling the cache.
            return GetTrilobitaRows(ARow.GetType(), ASQL);

        }

        /// <summary>
        /// 执行SQL语句以获取DataReader
        /// </summary>
        /// <param name="ASQL">欲执行的SQL语句</param>
        public static SqlDataReader GetTrilobitaRows(string ASQL)
        {
            //返回的DataReader仍在此连接上读取，所以不在这里释放连接，由连接池的计时回收
            DbConnectPool.Connection Conn = DbConnectPool.Instance.GetConnection();
            Selector Sel = new Selector(Conn);
            SqlDataReader DR = Sel.GetTrilobitaRows(ASQL);
            return DR;
        }

        /// <summary>
        /// 更新Trilobita对象
        /// </summary>
        /// <param name="ARow">欲执行编辑的Trilobita对象</param>
        public static TrilobitaRow Update(TrilobitaRow ARow)
        {
            // Runs the Updator on its own connection with no transaction opened by this method.
            using (DbConnectPool.Connection Conn = DbConnectPool.Instance.GetConnection())
            {
                Updator Upt = new Updator(Conn);
                TrilobitaRow aRow = Upt.Update(ARow);
                return aRow;
            }
        }

        /// <summary>
        /// 更新Trilobita对象
        /// </summary>
        /// <param name="ARows">欲执行编辑的Trilobita对象数组</param>
        public static TrilobitaRow[] Update(TrilobitaRow[] ARows)
        {
            using (DbConnectPool.Connection Conn = DbConnectPool.Instance.GetConnection())
            {
                Updator Upt = new Updator(Conn);
                TrilobitaRow[] aRows = Upt.Update(ARows);
                return aRows;
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="ASQL">欲执行的SQL语句</param>
        public static void Update(string ASQL)
        {
            using (DbConnectPool.Connection Conn = DbConnectPool.Instance.GetConnection())
            {
                Updator Upt = new Updator(Conn);
                Upt.Update(ASQL);
            }
        }

        /// <summary>
        /// 创建记录
        /// </summary>
        /// <param name="ARow">欲执行创建的Trilobita对象</param>
        public static TrilobitaRow CreateRow(TrilobitaRow ARow)
        {
            using (DbConnectPool.Connection Conn = DbConnectPool.Instance.GetConnection())
            {
                // Creation runs inside its own transaction on this connection, so work done by
                // Creator before a failure is rolled back.
                Conn.BeginTrans();
                try
                {
                    Creator Crt = new Creator(Conn);
                    TrilobitaRow aRow = Crt.CreateRow(ARow);

                    Conn.Commit();
                    return aRow;
                }
                catch (Exception err)
                {
                    Conn.RollBack();
                    // Rethrows a new plain Exception carrying only the message, so callers do not
                    // get the original exception type or stack trace.
                    throw new Exception(err.Message);
                }
            }
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="ARow">欲执行删除的Trilobita对象</param>
        public static void Delete(TrilobitaRow ARow)
        {
            using (DbConnectPool.Connection Conn = DbConnectPool.Instance.GetConnection())
            {
                Deletor Dlt = new Deletor(Conn);
                Dlt.Delete(ARow);
            }
        }

        /// <summary>
        /// 根据类型删除记录
        /// </summary>
        /// <param name="ARow">欲执行删除的Trilobita对象</param>
        public static void DeleteRows(TrilobitaRow ARow)
        {
            using (DbConnectPool.Connection Conn = DbConnectPool.Instance.GetConnection())
            {
                Deletor Dlt = new Deletor(Conn);
                Dlt.DeleteRows(ARow);
            }
        }

        /// <summary>
        /// 执行SQL语句删除记录
        /// </summary>
        /// <param name="ASQL">欲执行的SQL语句</param>
        public static void Delete(string ASQL)
        {
            using (DbConnectPool.Connection Conn = DbConnectPool.Instance.GetConnection())
            {
                Deletor Dlt = new Deletor(Conn);
                Dlt.Delete(ASQL);
            }
        }

        /// <summary>
        /// 根据Trilobita对象取得对应字段的值
        /// </summary>
        /// <param name="AField">对应的字段</param>
        /// <param name="ARow">对象</param>
        /// <returns>字段值</returns>
        internal static object GetFieldsValue(FieldInfo AField,TrilobitaRow ARow)
        {
            // Shared entry point for rendering a field value; the key and example lookups above
            // compare these renderings as strings.
            return GetFieldsValueCore(AField, ARow);
        }

        /// <summary>
        /// 生成字段值的SQL文字
        /// </summary>
        /// <param name="AField">字段属性</param>
        /// <param name="AValue">字段值</param>
        /// <returns>SQL文字</returns>
        private static string ToSqlLiteral(FieldAttribute AField, string AValue)
        {
            decimal Number;
            // A value is left unquoted only when the field type is "N" and the text parses as an
            // invariant-culture number. "12.5" stays 12.5, while "abc" on an "N" field, or any
            // value on a "C" field, becomes a quoted string.
            if (AField.FieldType.Trim() == "N" && decimal.TryParse(AValue, NumberStyles.Float, CultureInfo.InvariantCulture, out Number))
                return AValue.Trim();
            // Doubling single quotes keeps the value inside one SQL string literal: O'Brien
            // becomes 'O''Brien'.
            return "'" + AValue.Replace("'", "''") + "'";
        }

        private static object GetFieldsValueCore(FieldInfo AField, TrilobitaRow ARow)
        {
            // A null field renders as "", which the example lookup treats as not set.
            object Result = AField.GetValue(ARow);
            if (Result == null)
                return "";
            string ATypeString = Result.GetType().ToString();
            // Switches on the runtime type name, so a boxed value is matched by what it actually
            // holds, not by the field's declared type.
            switch (ATypeString.Trim())
            {
                case "System.DateTime":
                    DateTime CurDate = (DateTime)Result;
                    // Date and time use the current culture's short patterns, so the text, and the
                    // string comparisons built on it, can differ between machine cultures.
                    string ACurDate = CurDate.ToShortDateString() + " " + CurDate.ToShortTimeString();
                    // DateTime.MinValue, the default of an unassigned DateTime field, renders as
                    // "" so it counts as not set.
                    if (CurDate == DateTime.MinValue)
                        return "";
                    else
                        return ACurDate;
                case "System.Boolean":
                    // Booleans render as "1" or "0", so false falls under the example lookup's
                    // not-set rule.
                    return ((bool)Result ? "1" : "0");
                case "System.Byte[]":
                    // Byte arrays are returned as the array object itself rather than as text.
                    return Result;
            }
            // Everything else is converted with the invariant culture, so 3.5 renders as "3.5"
            // whatever the machine's decimal separator.
            return System.Convert.ToString(Result, CultureInfo.InvariantCulture);
        }
    }
}
