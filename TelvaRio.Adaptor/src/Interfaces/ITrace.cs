/*
 * Trace sink with three overloads, including a delegate form so message text can be built only
 * when needed.
 */
using System;
using TelvaRio.Adaptor.Model;

namespace TelvaRio.Adaptor.Interfaces
{
    public interface ITrace
    {
        void Trace(TraceLevel level, string tag, Func<string> message);
        void Trace(TraceLevel level, string tag, string message);
        void Trace(TraceLevel level, string tag, string message, params object[] args);
    }
}
