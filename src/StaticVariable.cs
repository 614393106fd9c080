namespace ZENLEREX.Win.Common
{
    /// <summary>
    /// 客户端的全局变量。
    /// </summary>
    public class StaticVariable
    {
        /// <summary>
        /// 帮助文件。
        /// </summary>
        public static string HelpNamespace;

        /// <summary>
        /// 消息窗口的标题。
        /// </summary>
        public static string MessageBoxTitle;

        /// <summary>
        /// 服务器的 Web 服务。
        /// </summary>
        public static ZENLEREXWebService sZENLEREXWebService;
    }
}
