/*
 * Holds the constants the download steps share: path formats filled in with string.Format, the
 * Chinese status texts written to the grid's status column and two text encodings, plus a helper
 * that empties a folder.
 */
using System.IO;
using System.Text;

namespace HotWater
{
    public static class Global
    {
        public enum DOC_TYPE
        {
            TXT
        }

        public static class _FILE_PATH
        {
            /// <summary>
            /// Relative to path_abs; {0} is the 1-based page number, matching the i.swf and i.jpg
            /// files ffmpeg reads and writes in temp.
            /// </summary>
            public const string SWF_SMALL_PATH = "temp\\{0}.swf";
            public const string JPG_SMALL_PATH = "temp\\{0}.jpg";
            public const string TXT_FULL_PATH = "{0}\\{1}.txt";
            /// <summary>
            /// {0} is the save folder and {1} the document name taken from the page title.
            /// </summary>
            public const string PDF_FULL_PATH = "{0}\\{1}.pdf";
        }

        public static class _WORK_STATUS_INFO
        {
            public const string SUCCESS = "下载成功";
            public const string START_WORK = "正在下载";
            public const string CREATE_TXT = "正在生成文本";
            public const string CREATE_JPG = "正在生成图片";
            public const string CREATE_PDF = "正在生成PDF";
            public const string DOWN_ERROR = "下载失败";
        }

        public static class _FILE_ENCODING
        {
            public static readonly Encoding CN = Encoding.GetEncoding("GB2312");
            // Page data is read and written through it byte for byte.
            public static readonly Encoding EN = Encoding.GetEncoding("ISO-8859-1");
        }

        public static class SNK
        {
            public const string keywords = "bdwk";
        }

        /// <summary>
        /// Deletes the files of a folder, silently.
        /// </summary>
        public static void Clear(string folder)
        {
            // One try covers the whole loop, so a missing folder or the first file that can't be
            // deleted ends the clearing without an error.
            try
            {
                foreach (string file in Directory.GetFiles(folder))
                {
                    File.Delete(file);
                }
            }
            catch
            {

            }
        }
    }
}
