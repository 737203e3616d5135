using System.ComponentModel;

namespace DRATEREX.Model.Enum
{
    /// <summary>
    /// 性别枚举
    /// <para>Description 描述</para>
    /// </summary>
    public enum EnumSex
    {
        /// <summary>
        /// The values start at 1, so 0 or null in Sex fields is not a valid sex value.
        /// </summary>
        [Description("男")]
        Man = 1,
        [Description("女")]
        Women = 2
    }
}
