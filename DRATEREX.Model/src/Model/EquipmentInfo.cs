/*
 * Minimal serializable pair linking a device's SN to its EquipmentID; either string may be null.
 */
using System;
using System.Runtime.Serialization;

namespace DRATEREX.Model.Model
{
    /// <summary>
    /// 设备 
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class EquipmentInfo
    {
        [DataMember]
        public string SN { get; set; }
        [DataMember]
        public string EquipmentID { get; set; }
    }
}
