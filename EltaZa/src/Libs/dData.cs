using System.Windows.Controls;

namespace EltaZa.Libs
{
    /// <summary>
    /// 批量标识实体类
    /// </summary>
    public struct dData
    {
        // 标记点连续数量
        public int len;

        // 标记位所属行号
        public int pr;

        // 标识位所属列号
        public int pc;
    }
}
