/*
 * Attribute placed on a row class's fields to map each one to a column: column name, type code,
 * length, and whether it is a primary key or auto-numbered. DbOperator finds it by reflection,
 * uses IsPK to pick key filters, and uses FieldName and FieldType to write SQL comparisons.
 */
using System;

namespace Will.Trilobita.Engine
{
    /// <summary>
    /// 描述字段属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Field,Inherited=false)]
    public partial class FieldAttribute:Attribute
    {
        private string _FieldName=string.Empty;
        private string _FieldType=string.Empty;
        private int _FieldLength = 0;
        private bool _IsPK = false;
        internal string TitleName = string.Empty;
        internal string Value = string.Empty;
        private bool _IsAuto = false;

        /// <summary>
        /// 构造字段属性
        /// </summary>
        /// <param name="AName">字段名称</param>
        /// <param name="AType">字段类型（"C": 字符；"N": 数值；）</param>
        /// <param name="ALen">字段长度</param>
        /// <param name="AIsPK">是否主键</param>
        /// <param name="AIsAuto">是否自动编号</param>
        public FieldAttribute(string AName,string AType,int ALen,bool AIsPK,bool AIsAuto)
        {
            _FieldName = AName;
            // Only "N" changes how values are written into SQL, leaving numeric text unquoted; any
            // other code is quoted as text.
            _FieldType = AType;
            _FieldLength = ALen;
            _IsPK = AIsPK;
            _IsAuto = AIsAuto;
        }

        /// <summary>
        /// 是否自动编号
        /// </summary>
        public bool IsAuto
        {
            get { return _IsAuto; }
        }

        /// <summary>
        /// 是否主键
        /// </summary>
        public bool IsPK
        {
            get { return _IsPK; }
        }

        /// <summary>
        /// 字段名称
        /// </summary>
        public string FieldName
        {
            get{return _FieldName;}
        }

        /// <summary>
        /// 字段类型
        /// </summary>
        public string FieldType
        {
            get { return _FieldType; }
        }

        /// <summary>
        /// 字段长度
        /// </summary>
        public int FieldLength
        {
            get{return _FieldLength;}
        }
    }
}
