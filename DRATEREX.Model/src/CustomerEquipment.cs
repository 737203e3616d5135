using System;
using System.Runtime.Serialization;

namespace DRATEREX.Model
{
    /// <summary>
    /// 客户设备
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class CustomerEquipment
    {
        #region Model
        /// <summary>
        /// 客户Id
        /// </summary>
        [DataMember]
        public string CustomerId { get; set; }

        /// <summary>
        /// 设备Id
        /// </summary>
        [DataMember]
        public string EquipmentId { get; set; }
        /// <summary>
        /// 医生Id
        /// </summary>
        [DataMember]
        public string DoctorId { get; set; }
        /// <summary>
        /// 疼痛检测默认显示，1是默认显示当前数据；
        /// </summary>
        [DataMember]
        public int? DefaultShow { get; set; }
        /// <summary>
        /// 客户姓名
        /// </summary>
        [DataMember]
        public virtual string CustomerName { get; set; }
        /// <summary>
        /// 手机
        /// </summary>
        [DataMember]
        public virtual string Phone { get; set; }
        /// <summary>
        /// 产品SN号
        /// </summary>
        [DataMember]
        public string SN { get; set; }
        #endregion Model
    }
}
