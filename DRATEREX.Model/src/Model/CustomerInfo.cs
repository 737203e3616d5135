using System;
using System.Runtime.Serialization;

namespace DRATEREX.Model.Model
{
    /// <summary>
    /// 判断客戶是否存在，
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class CustomerInfo
    {
        #region Model

        /// <summary>
        /// 用户id:
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// 性别1男，2女
        /// </summary>
        [DataMember]
        public int? Sex { get; set; }
     
        /// <summary>
        /// 手机号码
        /// </summary>
        [DataMember]
        public string Tel { get; set; }
        #endregion Model
    }
}
