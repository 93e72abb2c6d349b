/*
 * Holds process-wide string settings in one static dictionary that callers fill, as the example
 * and tests do.
 */
using System.Collections.Generic;

namespace MaiWenKernel
{
    public static class SysContents
    {
        /// <summary>
        /// 配置项, "sqlcon" 为数据库连接串
        /// </summary>
        public static Dictionary<string, string> dic_config = new Dictionary<string, string>();
    }
}
