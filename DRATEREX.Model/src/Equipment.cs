using System;
using System.Runtime.Serialization;

namespace DRATEREX.Model
{
    /// <summary>
    /// 产品注册
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class Equipment
    {
        #region Model
        /// <summary>
        /// 设备Id
        /// </summary>
        [DataMember]
        public string EquipmentId { get; set; }

        /// <summary>
        /// 医疗机构Id
        /// </summary>
        [DataMember]
        public string HospitalId { get; set; }

        /// <summary>
        /// 设备类型Id
        /// </summary>
        [DataMember]
        public string EquipmentTypeId { get; set; }

        /// <summary>
        /// Producer, ProduceDate and DurableYears are all optional; null means not recorded.
        /// </summary>
        [DataMember]
        public string Producer { get; set; }

        [DataMember]
        public DateTime? ProduceDate { get; set; }

        /// <summary>
        /// Stored as a count of years. No end-of-life date is derived from it here.
        /// </summary>
        [DataMember]
        public int? DurableYears { get; set; }

        /// <summary>
        /// mac
        /// </summary>
        [DataMember]
        public string Mac { get; set; }

        /// <summary>
        /// 产品ID号
        /// </summary>
        [DataMember]
        public string IDcode { get; set; }

        /// <summary>
        /// 产品SN号
        /// </summary>
        [DataMember]
        public string SN { get; set; }

        /// <summary>
        /// 生产批次
        /// </summary>
        [DataMember]
        public string Batch { get; set; }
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
        /// 备注
        /// </summary>
        [DataMember]
        public string Note { get; set; }

        /// <summary>
        /// 绑定状态1可绑定，0不可绑定
        /// </summary>
        [DataMember]
        public int? Flag { get; set; }
        /// <summary>
        /// 电量
        /// </summary>
        [DataMember]
        public int Battery { get; set; }
        #endregion Model
    }
}
