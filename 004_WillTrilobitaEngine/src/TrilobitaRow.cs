/*
 * Base class for mapped rows. It tracks each object's pending change in Status and turns it into a
 * create, update or delete when saved. A new object starts as New, SetFlag lets subclasses mark
 * Update, and Delete marks Delete. Save dispatches on that status: it raises the matching
 * before-event, calls DbOperator, then moves to Newed, Updated or Deleted, which raises the
 * after-event. The static batch Save overloads push many rows through one DbOperator inside a
 * single transaction.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Reflection;

namespace Will.Trilobita.Engine
{
    /// <summary>
    /// 数据库中对应的行对象
    /// </summary>
    [Serializable]
    public class TrilobitaRow
    {
        /// <summary>
        /// 在新建数据行前调用
        /// </summary>
        public delegate void BeforeNewRow();
        /// <summary>
        /// 在新建数据行后调用
        /// </summary>
        public delegate void NewedRow();

        /// <summary>
        /// 在更新数据行前调用
        /// </summary>
        public delegate void BeforeUpdateRow();
        /// <summary>
        /// 在更新数据行后调用
        /// </summary>
        public delegate void UpdatedRow();

        /// <summary>
        /// 在删除数据行前调用
        /// </summary>
        public delegate void BeforeDeletedRow();
        /// <summary>
        /// 在删除数据行后调用
        /// </summary>
        public delegate void DeletedRow();

        /// <summary>
        /// 构造函数
        /// </summary>
        protected TrilobitaRow()
        {
            // Assigning through the property runs the setter, but New has no after-event, so
            // nothing fires here.
            Status = WillStatus.New;
        }

        /// <summary>
        /// 主键值
        /// </summary>
        protected string _Keys = string.Empty;
        /// <summary>
        /// 主键值
        /// </summary>
        public string Keys
        {
            get { return _Keys; }
            set { _Keys = value; }
        }

        /// <summary>
        /// 对应数据表名
        /// </summary>
        protected string TableName = string.Empty;
        /// <summary>
        /// 取表名
        /// </summary>
        /// <returns>表名</returns>
        public string GetTableName(){return TableName;}

        private WillStatus _Status=WillStatus.None;
        /// <summary>
        /// 行状态
        /// </summary>
        public WillStatus Status
        {
            get{return _Status;}
            set 
            { 
                _Status = value;
                // Each after-event fires on every assignment of its status, not only from Save;
                // setting Status to Updated by hand also raises AfterUpdateRowEvent.
                switch(_Status)
                {
                    case WillStatus.Newed:
                        if(AfterNewRowEvent != null)
                            AfterNewRowEvent();
                        break;
                    case WillStatus.Deleted:
                        if (AfterDeleteRowEvent != null)
                            AfterDeleteRowEvent();
                        break;
                    case WillStatus.Updated:
                        if (AfterUpdateRowEvent != null)
                            AfterUpdateRowEvent();
                        break;
                }
            }
        }

        /// <summary>
        /// 新建记录前执行
        /// </summary>
        public event BeforeNewRow BeforeNewRowEvent;
        /// <summary>
        /// 新建记录后执行
        /// </summary>
        public event NewedRow AfterNewRowEvent;
        
        /// <summary>
        /// 更新记录前执行
        /// </summary>
        public event BeforeUpdateRow BeforeUpdateRowEvent;
        /// <summary>
        /// 更新记录后执行
        /// </summary>
        public event UpdatedRow AfterUpdateRowEvent;

        /// <summary>
        /// 删除记录前执行
        /// </summary>
        public event BeforeDeletedRow BeforeDeletedRowEvent;
        /// <summary>
        /// 删除记录后执行
        /// </summary>
        public event DeletedRow AfterDeleteRowEvent;

        /// <summary>
        /// 设置产生变化的数据行状态标示
        /// </summary>
        protected void SetFlag()
        {
            // A pending create or delete is never turned into an update. After a successful save
            // to Newed or Updated, a further change marks Update again, so the next Save writes an
            // update.
            if(Status!=WillStatus.New && Status!=WillStatus.Delete && Status!=WillStatus.Deleted)
                Status = WillStatus.Update;
        }


        /// <summary>
        /// 执行编辑动作
        /// </summary>
        public void Save()
        {
            // Statuses without a case here, such as None, Newed, Updated and Deleted, make Save do
            // nothing.
            switch(Status)
            {
                case WillStatus.New :
                    //新建
                    if (BeforeNewRowEvent != null)
                        BeforeNewRowEvent();
                    // Uses the static operation with its own connection; if it throws, Status
                    // stays New and the after-event does not fire, so Save can be called again.
                    DbOperator.CreateRow(this);
                    Status = WillStatus.Newed;
                    break;
                case WillStatus.Update:
                    
                    //更新
                    if (BeforeUpdateRowEvent != null)
                        BeforeUpdateRowEvent();
                    DbOperator.Update(this);
                    Status = WillStatus.Updated;
                    break;
                case WillStatus.Delete :
                    //删除
                    if (BeforeDeletedRowEvent != null)
                        BeforeDeletedRowEvent();
                    DbOperator.Delete(this);
                    Status = WillStatus.Deleted;
                    break;
             }
        }

        /// <summary>
        /// Same dispatch as Save, but through the caller's DbOperator so the write joins its open
        /// transaction. Status moves and the after-event fires per row at once, so if a later row
        /// fails and the batch is rolled back, earlier rows still show Newed, Updated or Deleted.
        /// </summary>
        internal void Save(DbOperator AOperator)
        {
            switch (Status)
            {
                case WillStatus.New:
                    //新建
                    if (BeforeNewRowEvent != null)
                        BeforeNewRowEvent();
                    AOperator.Creator.CreateRow(this);
                    Status = WillStatus.Newed;
                    break;
                case WillStatus.Update:

                    //更新
                    if (BeforeUpdateRowEvent != null)
                        BeforeUpdateRowEvent();
                    AOperator.Updator.Update(this);
                    Status = WillStatus.Updated;
                    break;
                case WillStatus.Delete:
                    //删除
                    if (BeforeDeletedRowEvent != null)
                        BeforeDeletedRowEvent();
                    AOperator.Deletor.Delete(this);
                    Status = WillStatus.Deleted;
                    break;
            }
        }

        /// <summary>
        /// 执行取消动作
        /// </summary>
        public void Delete()
        {
            // Only marks the row; nothing is removed until Save, and a row already Deleted keeps
            // that status, so Save does nothing for it.
            if(Status != WillStatus.Deleted)
                Status = WillStatus.Delete;
        }

        /// <summary>
        /// 向数据库同步一批对象
        /// </summary>
        /// <param name="ARows">欲执行同步的Trilobita对象数组</param>
        public static bool Save(TrilobitaRow[] ARows)
        {
            // A null or empty batch counts as success without taking a connection.
            if (ARows == null || ARows.Length == 0)
                return true;
            DbOperator DbOpr = new DbOperator();
           

            try
            {
                // BeginTrans sits inside the outer try, so the connection is disposed even if
                // starting the transaction fails. That failure propagates, while failures while
                // saving rows are caught below.
                DbOpr.BeginTrans();
                try
                {
                    foreach (TrilobitaRow Obj in ARows)
                        Obj.Save(DbOpr);
                    DbOpr.Commit();
                    return true;
                }
                catch (Exception Err)
                {
                    // Failures while saving are reported only as false plus a console message; the
                    // exception is not rethrown.
                    System.Console.Write(Err.Message);
                    DbOpr.RollBack();
                    return false;
                }
            }
            finally
            {
                if (DbOpr != null)
                    DbOpr.Dispose();
            }
        }

        /// <summary>
        /// 批量存储
        /// </summary>
        /// <param name="ARows">Trilobita对象集合</param>
        /// <returns>存储成功或失败</returns>
        public static bool Save(List<TrilobitaRow> ARows)
        {
            if (ARows == null || ARows.Count == 0)
                return true;
            DbOperator DbOpr = new DbOperator();


            try
            {
                DbOpr.BeginTrans();
                try
                {
                    foreach (TrilobitaRow Obj in ARows)
                        Obj.Save(DbOpr);
                    DbOpr.Commit();
                    return true;
                }
                catch
                {
                    // This overload rolls back and returns false without writing the error
                    // anywhere.
                    DbOpr.RollBack();
                    return false;
                }
            }
            finally
            {
                if (DbOpr != null)
                    DbOpr.Dispose();
            }
        }

        /// <summary>
        /// 执行SQL语句,取得类型化对象队列
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="ASQL">SQL语句</param>
        /// <returns>对象队列</returns>
        public static T[] GetRowsFromSQL<T>(string ASQL) where T : TrilobitaRow,new()
        {
            return DbOperator.GetTrilobitaRows<T>(ASQL);
        }

       /// <summary>
        /// 批量读取Trilobita对象
       /// </summary>
        /// <typeparam name="T">TrilobitaRow类型</typeparam>
        /// <param name="ARow">Trilobita对象</param>
        /// <returns>批量读取返回的Trilobita对象</returns>
        public static T[] GetTrilobitaRows<T>(T ARow) where T:TrilobitaRow
        {
            // Query-by-example lookup on the probe's set fields; a null result stays null,
            // otherwise each row is cast to T.
            TrilobitaRow[] Rows = DbOperator.GetTrilobitaRows(ARow);
            if (Rows == null)
                return null;
            T[] Objs = new T[Rows.Length];
            for (int Index = 0; Index < Objs.Length; Index ++)
                Objs[Index] = (T)Rows[Index];
            return Objs;
        }
    }
}
