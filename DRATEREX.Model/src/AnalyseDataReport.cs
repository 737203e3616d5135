using System;
using System.Runtime.Serialization;

namespace DRATEREX.Model
{
    /// <summary>
    /// 查看报告
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class AnalyseDataReport
    {
        #region Model
        /// <summary>
        /// 分析数据Id
        /// </summary>
        [DataMember]
        public string AnalyseId { get; set; }

        /// <summary>
        /// 客户(患者)Id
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
        /// 分析状态0位分析中；1位分析完成；2位分析失败
        /// </summary>
        [DataMember]
        public int Flag { get; set; }
        /// <summary>
        /// 测试开始时间
        /// </summary>
        [DataMember]
        public DateTime ReportTime { get; set; }
        /// <summary>
        /// 生成时间
        /// </summary>
        [DataMember]
        public DateTime? CreateTime { get; set; }
        /// <summary>
        /// Has no description here. It is a non-nullable int, so it reads 0 whenever no value is
        /// assigned.
        /// </summary>
        [DataMember]
        public int IsRead { get; set; }
        #endregion Model
    }
}
