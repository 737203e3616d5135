using System;

namespace DRATEREX.Model.Model
{
    /// <summary>
    /// Has no DataContract attributes, unlike the entities. Unlike AnalyseData, UseState here is a
    /// plain settable int, and callers must fill it in themselves.
    /// </summary>
    public class AnalyseDataInfo
    {
        /// <summary>
        /// 分析数据Id
        /// </summary>
        public string AnalyseId { get; set; }

        /// <summary>
        /// 产品SN号
        /// </summary>
        public string SN { get; set; }

        /// <summary>
        /// 客户(患者)Id
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 设备Id
        /// </summary>
        public string EquipmentId { get; set; }

        /// <summary>
        /// 测试开始时间
        /// </summary>
        public DateTime BeginTime { get; set; }
        /// <summary>
        /// 测试结束时间
        /// </summary>
        public DateTime? EndTime { get; set; }
        /// <summary>
        /// 原始数据文件名称
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 原始数据文件存储路径
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// 生成时间
        /// </summary>
        public DateTime? CreateTime { get; set; }
        /// <summary>
        /// 样本大小，单位b
        /// </summary>
        public long? FileSize { get; set; }
        /// <summary>
        /// 分析状态0位分析中；1位分析完成；2位分析失败
        /// </summary>
        public int? Flag { get; set; }

        /// <summary>
        /// 数据使用状态
        /// 1.使用中2.已结束
        /// </summary>
        public int UseState { get; set; }
    }
}
