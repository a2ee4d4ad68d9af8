/*
 * Keeps a process-wide pool of open SqlConnection wrappers, reached through the lazily created
 * Instance singleton. GetConnection hands out an unused Connection, opening a new one while the
 * pool holds fewer than LinkNum. When the pool is full and busy, it polls once a second for up to
 * 30 tries. Each Connection tracks an in-use flag, one optional transaction and a one-second timer
 * counting how long it has been held; after 30 ticks in use it releases itself back to the pool.
 */
using System;
using System.Data.SqlClient;
using System.Collections;

using System.Threading;
using System.Timers;

using System.Data;



namespace Will.Trilobita.Engine
{
	internal class DbConnectPool
	{

		#region 数据连接池的处理
		/// <summary>
		/// Entries are added by GetConnection and are not removed anywhere in this class.
		/// </summary>
		ArrayList Links = new ArrayList();
		/// <summary>
		/// Serialises GetConnection, so only one caller scans or grows the pool at a time.
		/// </summary>
		object SyncObject = new object();
		internal DbConnectPool()
		{
		}

		/// <summary>
		/// 连接字符串
		/// </summary>
		public static string ConnectString = "Initial Catalog=SampleDb;Data Source=db-server.example;User ID=sa;Password=<password>";

       
		private static DbConnectPool _Instance = null;

		/// <summary>
		/// 获取层的特定实例
		/// </summary>
		public static DbConnectPool Instance
		{
			get
			{
				// Locking on the type makes the first creation happen once even with concurrent
				// callers.
				lock (typeof(DbConnectPool))
				{
					if (_Instance == null) _Instance = new DbConnectPool();
				}
				return _Instance;
			}
		}

		/// <summary>
		/// Pool size limit read by GetConnection; lowering it does not close connections already
		/// opened.
		/// </summary>
		private static int _LinkNum = 10;

		/// <summary>
		/// 获取设置链接池中的链接数
		/// </summary>
		public static int LinkNum
		{
			get
			{
				return _LinkNum;
			}
			set
			{
				_LinkNum = value;
			}
		}


		/// <summary>
		/// 获取连接池中的连接数
		/// </summary>
		/// <returns>返回链接池中的连接数</returns>
		public int GetPoolLinks()
		{
			return Links.Count;
		}

		/// <summary>
		/// 获取各个连接的状态
		/// </summary>
		/// <returns>返回连接状态数组</returns>
		public string[] GetLinkStatus()
		{
			int i = 0;
			// Returns null, not an empty array, when the pool is empty.
			if (Links.Count == 0) return null;

			string[] LinkStatus = new string[Links.Count];

			foreach (Connection Item in Links)
			{
				// Gives lines such as "连接1 使用状态:使用中 数据库状态Open".
				string temp = "连接" + Convert.ToString(i + 1) + " 使用状态:" + (Item.IsUsed ? "使用中" : "未使用");
				temp += " 数据库状态" + Item.Conn.State.ToString();
				LinkStatus[i] = temp;
				i++;
			}
			return LinkStatus;
		}

		/// <summary>
		/// 取得一个未使用的连接
		/// </summary>
		/// <returns>返回一个未使用的连接</returns>
		public Connection GetConnection()
		{
			// The lock is held through the whole wait, sleeps included, so other callers block
			// until this one gets a connection or gives up.
			lock (SyncObject)
			{
				try
				{
					// Up to 30 rounds with a one-second sleep, so about 30 seconds pass before
					// null is returned.
					int time = 30;
					while (time != 0)
					{
						foreach (Connection temp in Links)
						{
							if (!temp.IsUsed)
							{
								// ReStart marks it used and reopens it if it is closed or the
								// connect string has changed.
								temp.ReStart();
								return temp;
							}
						}

						// The pool grows only when every existing connection is in use.
						if (Links.Count < LinkNum)
						{
							Connection NewConn = new Connection();
							Links.Add(NewConn);
							NewConn.ReStart();
							return NewConn;
						}
						time--;
						Thread.Sleep(1000);
					}
					return null;
				}
				catch (Exception ex)
				{
					Console.Write(ex.Message);
					// Any failure, such as being unable to open a new connection, is rethrown with
					// the original message appended.
					throw new Exception("数据库连接失败，请联系管理员:" + ex.Message);
				}
			}
		}



		/// <summary>
		/// 数据库连接对象
		/// </summary>
		internal class Connection : IDisposable
		{
			SqlConnection MyConn = new SqlConnection();

			string _Guid = string.Empty;
			string _ConnectString = string.Empty;
			/// <summary>
			/// Ticks each second to advance _LinkTime; Elapsed runs on a thread-pool thread.
			/// </summary>
			System.Timers.Timer Timer = new System.Timers.Timer(1000);
			internal SqlTransaction MyTrans = null;

			bool _IsUsed = false;
			private int _LinkTime = 0;

			internal Connection()
			{

				_Guid = System.Guid.NewGuid().ToString();
				// Remembers the connect string used so ReStart can detect a later change.
				MyConn.ConnectionString = _ConnectString = DbConnectPool.ConnectString;
				// Opens at once, so constructing a Connection throws if the database can't be
				// reached.
				MyConn.Open();

				Timer.Elapsed += new ElapsedEventHandler(AddLinkTime);
				Timer.Start();
			}


			/// <summary>
			/// 获取数据库连接对象
			/// </summary>
			internal SqlConnection Conn
			{
				get
				{
					return MyConn;
				}
			}

			/// <summary>
			/// 获取连接对象的GUID
			/// </summary>
			internal string Guid
			{
				get
				{
					return _Guid;
				}
			}

			/// <summary>
			/// 获取是是否正在被使用中
			/// </summary>
			internal bool IsUsed
			{
				get
				{
					return _IsUsed;
				}
			}

			internal int LinkTime
			{
				get
				{
					return _LinkTime;
				}
			}


			/// <summary>
			/// 新创建并获取事务
			/// </summary>
			internal void BeginTrans()
			{
				// Only one transaction is tracked; the command helpers below pass MyTrans to every
				// command.
				MyTrans = MyConn.BeginTransaction();
			}


			/// <summary>
			/// 事务提交
			/// </summary>
			internal void Commit()
			{
				// Clearing MyTrans makes later commands run outside any transaction.
				if (MyTrans != null)
				{
					MyTrans.Commit();
					MyTrans = null;
				}

			}

			/// <summary>
			/// 事务回滚
			/// </summary>
			internal void RollBack()
			{
				if (MyTrans != null)
				{
					MyTrans.Rollback();
					MyTrans = null;
				}

			}

			/// <summary>
			/// 重新复位链接和事务
			/// </summary>
			internal void ReStart()
			{
				// Has no effect on a connection already in use.
				if (IsUsed) return;

				//连接字符串已被更改时，按新的字符串重新连接
				if (MyConn.State != ConnectionState.Open || _ConnectString != DbConnectPool.ConnectString)
				{
					// A pending transaction is rolled back before the reconnect.
					if (MyTrans != null)
					{
						MyTrans.Rollback();
						MyTrans = null;
					}

					MyConn.Close();
					MyConn.ConnectionString = _ConnectString = DbConnectPool.ConnectString;
					MyConn.Open();
				}
				// The hold count restarts from zero for the new user.
				Timer.Start();
				_IsUsed = true;
				_LinkTime = 0;

			}


			private void AddLinkTime(object sender, System.Timers.ElapsedEventArgs e)
			{
				// At 30 ticks, about 30 seconds held, Close releases the connection; idle
				// connections just keep counting.
				if (_LinkTime == 30 && IsUsed)
				{
					Close();
					_IsUsed = false;
				}
				else
					_LinkTime++;
			}

			/// <summary>
			/// 释放对象时调用的函数，此函数用于关闭连接
			/// </summary>
			public void Close()
			{
				Timer.Stop();
				if (MyTrans != null)
				{
					MyTrans.Rollback();
					MyTrans = null;
				}
				// The SqlConnection is only reopened when a command is executing; otherwise it
				// stays open for reuse.
				if (Conn.State == ConnectionState.Executing)
				{
					Conn.Close();
					Conn.Open();
				}
				_IsUsed = false;
				_LinkTime = 0;
			}

			/// <summary>
			/// 释放对象时调用的函数，此函数用于关闭连接
			/// </summary>
			public void Dispose()
			{
				// Disposing returns the wrapper to the pool rather than closing the SqlConnection.
				Close();
			}

			#region 快捷数据库操作

			/// <summary>
			/// 执行无值返回的语句
			/// </summary>
			/// <param name="ASql">T_SQL语法</param>
			/// <returns></returns>
			public int ExecuteNoQuery(string ASql)
			{
				SqlCommand com = new SqlCommand(ASql, MyConn, MyTrans);
				try
				{
					return com.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					throw new Exception(e.Message);
				}
				finally
				{
					com.Dispose();
				}
			}

			/// <summary>
			/// 执行有一个返回值的函数（通常是统计数）
			/// </summary>
			/// <param name="ASql">T-SQL语法</param>
			/// <returns></returns>
			public object ExecuteScalar(string ASql)
			{
				SqlCommand com = new SqlCommand(ASql, MyConn, MyTrans);
				try
				{
					return com.ExecuteScalar();
				}
				catch (Exception e)
				{
					throw new Exception(e.Message);
				}
				finally
				{
					com.Dispose();
				}
			}


			/// <summary>
			/// 执行返回一个SqlDataReader的函数
			/// </summary>
			/// <param name="ASql">T-SQL语法</param>
			/// <returns></returns>
            public SqlDataReader ExcuteReader(string ASql)
			{
				try
				{
					SqlCommand command = new SqlCommand(ASql, MyConn, MyTrans);
					// The reader stays open and blocks other commands on this connection until the
					// caller closes it, unless multiple active result sets are enabled.
					return command.ExecuteReader();
				}
				catch (Exception e)
				{
					throw new Exception(e.Message);
				}
			}

			#endregion
		}

		#endregion
	}
}
