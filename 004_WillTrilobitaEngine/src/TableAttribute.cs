using System;

namespace Will.Trilobita.Engine
{
	/// <summary>
	/// 表名属性
	/// </summary>
	[AttributeUsage(AttributeTargets.Class,Inherited=false)]
	public class TableAttribute:Attribute
	{
		/// <summary>
		/// The owning attribute is not inherited, and the engine reads it from the row's own type,
		/// so each row class must declare it.
		/// </summary>
		private string _TableName = string.Empty;

		private bool _ObjectPool = false;

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="AName">表名</param>
		/// <param name="AIsPool">是否具有对象缓存池</param>
		public TableAttribute( string AName ,bool AIsPool)
		{
			_TableName = AName;
			_ObjectPool = AIsPool;
		}


		/// <summary>
		/// 获取设置的表名
		/// </summary>
		public string TableName
		{
			get
			{
				return _TableName;
			}
		}


		/// <summary>
		/// 获取是否具有缓冲池
		/// </summary>
		public bool ObjectPool
		{
			get
			{
				return _ObjectPool;
			}
		}
	}
}
