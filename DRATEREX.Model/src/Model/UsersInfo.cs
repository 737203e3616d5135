using System;
using System.Runtime.Serialization;

namespace DRATEREX.Model.Model
{
    /// <summary>
    /// 医院或者供应商注册
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class UsersInfo
    {
        /// <summary>
        /// 医院或者供应商ID
        /// </summary>
        [DataMember]
        public string UserId { get; set; }
        /// <summary>
        /// 医院或者供应商
        /// </summary>
        [DataMember]
        public string UserName { get; set; }
        /// <summary>
        /// 手机
        /// </summary>
        [DataMember]
        public string Phone { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        [DataMember]
        public string Password { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [DataMember]
        public DateTime CreateTime { get; set; }
    }
}
