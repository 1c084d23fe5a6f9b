using System.Text;

namespace Z_XiakePre_Pllugin.Util
{
    /// <summary>
    /// String helpers; the shared StringBuilder is for the UI on the main thread only, while Format
    /// and Concat build their own strings and may run on the AI's worker threads.
    /// </summary>
    public static class StringUtility
    {
        public static readonly StringBuilder StringBuilder = new StringBuilder(256);

        public static void Clear(StringBuilder sb)
        {
            sb.Length = 0;
        }

        public static string Format(string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static string Concat(params object[] values)
        {
            return string.Concat(values);
        }
    }
}
