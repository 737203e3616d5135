/*
 * Names the 0 and 1 values that the IsEnabled fields store, with display descriptions.
 */
using System.ComponentModel;

namespace DRATEREX.Model.Enum
{
    public enum EnumIsEnabled
    {
        [Description("禁用")]
        Disabled = 0,
        [Description("启用")]
        Enabled = 1
    }
}
