/*
 * Serializable carrier pairing an app user (UsersId, UserName, Phone) with one device
 * (EquipmentID, SN); nothing here keeps EquipmentID and SN consistent.
 */
using System;
using System.Runtime.Serialization;

namespace DRATEREX.Model
{
    /// <summary>
    /// App用户产品信息实体用于修改产品信息
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class UsersEquipmentInfo
    {
        #region Model

        /// <summary>
        /// 用户id:
        /// </summary>
        [DataMember]
        public string UsersId { get; set; }

        /// <summary>
        /// Data contract member names default to property names and are case-sensitive, so this
        /// serializes as EquipmentID, not EquipmentId.
        /// </summary>
        [DataMember]
        public string EquipmentID { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// 手机号码
        /// </summary>
        [DataMember]
        public string Phone { get; set; }

        /// <summary>
        /// 产品sn号
        /// </summary>
        [DataMember]
        public string SN { get; set; }
        #endregion Model
    }
}
