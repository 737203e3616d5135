/*
 * Carries a patient record across serialization boundaries. Every property is a DataMember, so
 * DataContractSerializer sees both the account fields (UserId, Phone, UserName) and the profile
 * fields. Nothing is computed or validated here; for example, BMI is stored as given and is not
 * derived from Weight and Height.
 */
using System;
using System.Runtime.Serialization;

namespace DRATEREX.Model
{
    /// <summary>
    /// 患者档案 (标准CH2016-04版)
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class Customer
    {
        #region Model_System_SYS_User_实体属性
        [DataMember]
        public string UserId { get; set; }
        [DataMember]
        public virtual String Phone { get; set; }
        #endregion Model_System_SYS_User_实体属性
        #region Model
        /// <summary>
        /// Age and Birthday are separate nullable members, and neither is checked against the
        /// other.
        /// </summary>
        [DataMember]
        public int? Age { get; set; }

        [DataMember]
        public string Sex { get; set; }

        [DataMember]
        public DateTime? Birthday { get; set; }

        [DataMember]
        public decimal? Weight { get; set; }

        [DataMember]
        public decimal? Height { get; set; }

        [DataMember]
        public decimal? BMI { get; set; }

        [DataMember]
        public decimal? Neck { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string Note { get; set; }
        /// <summary>
        /// 是否可用，1可用，0不可用
        /// </summary>
        [DataMember]
        public Nullable<int> IsEnabled { get; set; }
        #endregion Model
        #region Model_User_SYS_User_实体属性
        [DataMember]
        public virtual string UserName { get; set; }
        #endregion Model_User_SYS_User_实体属性

    }
}
