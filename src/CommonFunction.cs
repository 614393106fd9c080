/*
 * Turns text into pinyin initials: each non-ASCII character is encoded as GB2312 and its two-byte
 * value is looked up in ascending code ranges; ASCII letters and digits stay, and everything else
 * is dropped.
 */
using System.Text;

namespace ZENLEREX.Win.Common
{
    /// <summary>
    /// 公共函数。
    /// </summary>
    public class CommonFunction
    {
        // 按拼音首字母排列的 GB2312 一级汉字区：每个字母的起始区位码。
        private static readonly int[] LetterStarts = { 0xB0A1, 0xB0C5, 0xB2C1, 0xB4EE, 0xB6EA, 0xB7A2, 0xB8C1, 0xB9FE, 0xBBF7,
            0xBFA6, 0xC0AC, 0xC2E8, 0xC4C3, 0xC5B6, 0xC5BE, 0xC6DA, 0xC8BB, 0xC8F6, 0xCBFA, 0xCDDA, 0xCEF4, 0xD1B9, 0xD4D1, 0xD7FA };
        /// <summary>
        /// Letters[i] covers codes from LetterStarts[i] up to but not including LetterStarts[i +
        /// 1], so 23 letters use 24 bounds and the last bound only ends Z's range.
        /// </summary>
        private const string Letters = "ABCDEFGHJKLMNOPQRSTWXYZ";

        /// <summary>
        /// 取汉字的拼音首字母，张三得 ZS；ASCII 字母和数字保持原样，其他字符略去。
        /// </summary>
        public static string GetFirstLetter(string sText)
        {
            Encoding gb2312 = Encoding.GetEncoding("GB2312");
            StringBuilder sLetters = new StringBuilder();
            foreach (char c in sText)
            {
                if (c < 128)
                {
                    if (char.IsLetterOrDigit(c))
                        sLetters.Append(c);
                    continue;
                }
                byte[] bytes = gb2312.GetBytes(c.ToString());
                if (bytes.Length < 2)
                    continue;
                // Example: bytes 0xB0 and 0xC5 give 0xB0C5, which is the second bound, so B is
                // appended.
                int code = bytes[0] * 256 + bytes[1];
                for (int i = 0; i < Letters.Length; i++)
                {
                    // The bounds ascend, so at most one range matches; a code below the first
                    // bound, or at or above the last, adds nothing.
                    if (code >= LetterStarts[i] && code < LetterStarts[i + 1])
                        sLetters.Append(Letters[i]);
                }
            }
            return sLetters.ToString();
        }
    }
}
