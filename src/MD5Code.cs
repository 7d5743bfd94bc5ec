using System.Linq;

namespace HotWater
{
    public class MD5Code
    {
        /// <summary>
        /// Shifts every character of the text by num, for the statistics report.
        /// </summary>
        public string decrypt(string text, int num)
        {
            return new string(text.Select(c => (char)(c + num)).ToArray());
        }
    }
}
