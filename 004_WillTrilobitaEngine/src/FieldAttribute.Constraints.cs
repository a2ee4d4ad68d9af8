using System;

namespace Will.Trilobita.Engine
{
	/// <summary>
	/// 字段属性，是字段对应数据表的描述属性
	/// </summary>
	public partial class FieldAttribute
	{
		private bool _CanNull = true;

		private int _Limit = 0;

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="AFieldName">指定的字段名</param>
		public  FieldAttribute( string AFieldName)
		{
			_FieldName = "["+AFieldName+"]";
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="AFieldName">字段名</param>
		/// <param name="AIsPK">是否主键</param>
		/// <param name="AIsAuto">是否自增长，自增长则为主键</param>
		/// <param name="ACanNull">是否可以为空</param>
		/// <param name="ALimit">是否字符串长度，非字符串时为0</param>
		/// <param name="AFieldType">类型："N"为数值，"C"为字符串</param>
		public FieldAttribute(string AFieldName, bool AIsPK, bool AIsAuto ,bool ACanNull , int ALimit,string AFieldType)
		{
            _FieldName = AFieldName;

			_IsPK = AIsPK;
			_IsAuto = AIsAuto;
			_CanNull = ACanNull;
			_Limit = ALimit;

			try
			{
				_FieldType = AFieldType;
			}
			catch
			{
				throw new TypeLoadException("构造FieldAttribute属性时类型不支持");
			}
		}

		/// <summary>
		/// 获取是否可以为空
		/// </summary>
		public bool CanNull
		{
			get
			{
				return _CanNull;
			}
		}

		/// <summary>
		/// 获取字段长度，非字符串时为0
		/// </summary>
		public int Limit
		{
			get
			{
				return _Limit;
			}
		}

	}
}
