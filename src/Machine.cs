/*
 * Global settings read by other code: the message language, which Program can set from its second
 * argument, and a link translation hook that maps no names.
 */
namespace ZenviNo
{
    public enum Language { English, Chinese, Japanese, Taiwanese }

    public static class Machine
    {
        /// <summary>消息语言，启动参数未给出时为中文</summary>
        public static Language language = Language.Chinese;

        /// <summary>
        /// 输出保持模块发布时的名称，链接原样返回
        /// </summary>
        public static string TranslationStr(string link)
        {
            return link;
        }
    }
}
