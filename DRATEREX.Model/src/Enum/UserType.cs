using System.ComponentModel;

namespace DRATEREX.Model.Enum
{
    /// <summary>
    /// 用户类型
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// 医生
        /// </summary>
        [Description("医生")]
        Doctor = 10,

        /// <summary>
        /// 患者
        /// </summary>
        [Description("患者")]
        Patient = 20,

        /// <summary>
        /// 供应商
        /// </summary>
        [Description("供应商")]
        Supplier = 30
    }
}
