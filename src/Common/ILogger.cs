/*
 * Logging contract with level methods, exception reporting and a conditional assertion.
 */
using System;

namespace Z_XiakePre_Pllugin.Common
{
    public interface ILogger
    {
        void Log(string message);
        void Warning(string message);
        void Error(string message);
        void Exception(Exception exception);
        void Assert(bool condition, string message);
    }
}
