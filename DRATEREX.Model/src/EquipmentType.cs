/*
 * Serializable data contract describing a device type, keyed by EquipmentTypeId, the same value
 * Equipment holds in its EquipmentTypeId field; it only holds values.
 */
using System;
using System.Runtime.Serialization;

namespace DRATEREX.Model
{
    /// <summary>
    /// 设备类型
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class EquipmentType
    {
        #region Model
        /// <summary>
        /// 设备类型Id
        /// </summary>
        [DataMember]
        public string EquipmentTypeId { get; set; }

        /// <summary>
        /// 设备类型名
        /// </summary>
        [DataMember]
        public string EquipmentTypeName { get; set; }

        /// <summary>
        /// DI and Spec are plain strings with no format checks.
        /// </summary>
        [DataMember]
        public string DI { get; set; }

        [DataMember]
        public string Spec { get; set; }
        /// <summary>
        /// 是否可用，1可用，0不可用
        /// </summary>
        [DataMember]
        public int? IsEnabled { get; set; }
        #endregion Model
    }
}
