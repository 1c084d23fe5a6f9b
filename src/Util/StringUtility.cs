using System.Text;

namespace Z_XiakePre_Pllugin.Util
{
    /// <summary>
    /// String building through one shared StringBuilder; meant for the main thread only.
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
            Clear(StringBuilder);
            return StringBuilder.AppendFormat(format, args).ToString();
        }

        public static string Concat(params object[] values)
        {
            Clear(StringBuilder);
            foreach (object value in values)
            {
                StringBuilder.Append(value);
            }
            return StringBuilder.ToString();
        }
    }
}
