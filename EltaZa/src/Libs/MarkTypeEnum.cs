namespace EltaZa.Libs
{
    /// <summary>
    /// 配置编辑标识点类型
    /// </summary>
    public enum MarkTypeEnum
    {
        /// <summary>
        /// 默认类型
        /// </summary>
        DEFAULT = 0,

        /// <summary>
        /// 大括号类型
        /// </summary>
        CURLYBRACES = 1,
    }
}
