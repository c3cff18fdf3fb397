using System;
using System.Runtime.CompilerServices;

namespace SOLRIFENEndpoints
{
    /// <summary>
    /// Logging contract whose CallerMemberName parameters make the compiler fill in the calling
    /// method's name, so callers pass only the message or exception.
    /// </summary>
    public interface ILog
    {
        void WriteWithMethodName(string msg, [CallerMemberName] string callerMemberName = "");

        void LogException(Exception e, [CallerMemberName] string callerMemberName = "");

        void VerboseWrite(string msg, [CallerMemberName] string callerMemberName = "");

        string Mask(string text, int visibleLength);
    }
}
