/*
 * Severity levels named after the ILogger message methods, without Assert.
 */
namespace Z_XiakePre_Pllugin.Common
{
    public enum LogLevel
    {
        Log,
        Warning,
        Error,
        Exception,
    }
}
