/*
 * Holds the quality area's message texts as static read-only properties, each getter returning a
 * fixed literal that repeats the part of its name after the last underscore.
 */
namespace Mirara.Resource.Areas.AreaQuality
{
    /// <summary>
    /// The texts of the quality area.
    /// </summary>
    public class lang
    {
        public static string TRC_CheckOrderBll_取检单数据不存在 { get { return "取检单数据不存在"; } }
        public static string TRC_CheckOrderBll_审核成功 { get { return "审核成功"; } }
        public static string TRC_CheckOrderCtl_异常错误 { get { return "异常错误"; } }
        public static string TRC_CheckOrderCtl_必须是生产中已打印状态的追溯码级别与被替换码相同且未被添加到其它取检单 { get { return "必须是生产中已打印状态的追溯码级别与被替换码相同且未被添加到其它取检单"; } }
        public static string TRC_CheckOrderCtl_替换码 { get { return "替换码"; } }
    }
}
