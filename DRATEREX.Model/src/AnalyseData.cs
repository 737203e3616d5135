using System;
using System.Runtime.Serialization;

namespace DRATEREX.Model
{
    /// <summary>
    /// 分析数据文件关联表
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class AnalyseData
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
        /// 产品SN号
        /// </summary>
        [DataMember]
        public string EquipSN { get; set; }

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
        /// 测试开始时间
        /// </summary>
        [DataMember]
        public DateTime BeginTime { get; set; }
        /// <summary>
        /// 测试结束时间
        /// </summary>
        [DataMember]
        public DateTime? EndTime { get; set; }
        /// <summary>
        /// 原始数据文件名称
        /// </summary>
        [DataMember]
        public string fileName { get; set; }
        /// <summary>
        /// 原始数据文件存储路径
        /// </summary>
        [DataMember]
        public string filePath { get; set; }
        /// <summary>
        /// 生成时间
        /// </summary>
        [DataMember]
        public DateTime? CreateTime { get; set; }
        /// <summary>
        /// 样本大小，单位b
        /// </summary>
        [DataMember]
        public long? FileSize { get; set; }
        /// <summary>
        /// 分析状态0位分析中；1位分析完成；2位分析失败
        /// </summary>
        [DataMember]
        public int? Flag { get; set; }
        /// <summary>
        /// 数据使用状态
        /// 1.仍然在记录，持续记录2.停止记录
        /// </summary>
        [DataMember]
        public virtual int UseState
        {
            // Computed from EndTime on every read. The setter lets DataContractSerializer handle
            // the member; it ignores the value, so a sent value is not restored on the receiving
            // side and is derived again there from EndTime.
            get
            {
                // A null EndTime or the default DateTime.MinValue both count as still recording
                // (1). Any other end time, even one earlier than BeginTime, gives 2.
                if (EndTime == null || EndTime == DateTime.MinValue)
                    return 1;
                // An EndTime was set, so recording has stopped.
                return 2;
            }
            private set { }
        }
        #endregion Model
    }
}
