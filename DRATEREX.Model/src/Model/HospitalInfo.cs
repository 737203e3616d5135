using System;
using System.Runtime.Serialization;

namespace DRATEREX.Model.Model
{
    /// <summary>
    /// 医院信息 
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class HospitalInfo
    {
        /// <summary>
        /// 医院或者供应商ID
        /// </summary>
        [DataMember]
        public string HospitalId { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [DataMember]
        public string HospitalName { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        [DataMember]
        public string Linkman { get; set; }
        /// <summary>
        /// 手机
        /// </summary>
        [DataMember]
        public string Phone { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        [DataMember]
        public string Address { get; set; }
        /// <summary>
        /// 可用状态1可用；0不可用
        /// </summary>
        [DataMember]
        public int IsEnabled { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [DataMember]
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 邀请码
        /// </summary>
        [DataMember]
        public string InviteCode { get; set; }
    }
}
