using System;
using System.Runtime.Serialization;

namespace DRATEREX.Model
{
    /// <summary>
    /// 系统用户表
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class SYS_User
    {
        #region Model
        /// <summary>
        /// UserId and UserCode are separate string fields; this class ties neither one to the
        /// other.
        /// </summary>
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string UserCode { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// openid
        /// </summary>
        [DataMember]
        public string OpenId { get; set; }

        /// <summary>
        /// 身份证
        /// </summary>
        [DataMember]
        public string IdCard { get; set; }

        /// <summary>
        /// 电话号码
        /// </summary>
        [DataMember]
        public string Phone { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// 用户类型
        /// </summary>
        [DataMember]
        public int UserType { get; set; }

        /// <summary>
        /// 用户状态
        /// </summary>
        [DataMember]
        public int? UserStatus { get; set; }
        /// <summary>
        /// 是否可用，1可用，0不可用
        /// </summary>
        [DataMember]
        public int? IsEnabled { get; set; }
        /// <summary>
        /// 记录创建时间
        /// </summary>
        [DataMember]
        public DateTime? CreateTime { get; set; }
        /// <summary>
        /// 上次登录时间
        /// </summary>
        [DataMember]
        public DateTime? LastLoginTime { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        [DataMember]
        public string Note { get; set; }

        #endregion Model
        #region Model_Doctor_实体属性
        /// <summary>
        /// A Customer nested inside a user. It is carried with the user in the same data contract
        /// and may be null when no customer is attached.
        /// </summary>
        [DataMember]
        public virtual Customer Customer { get; set; }
        #endregion Model_Doctor_实体属性

    }
}
