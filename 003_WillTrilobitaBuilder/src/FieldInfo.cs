/*
 * Value struct pairing a data type name with its default length, two flags and a mapped Type.
 */
using System;

namespace Will.Trilobita.Builder
{
    public struct FieldInfo
    {
        public string DataType;
        public int DefaultLen;
        public bool AllowAuto;//自动计数器
        public bool AllowLenChange;//允许长度变更
        public Type TransType;//对应的类型
        public override string ToString()
        {
            // A default-constructed struct returns null here.
            return DataType;
        }
    }
}
