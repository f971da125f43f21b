/*
 * Trace severity, with implicit values 0, 1 and 2 from Diagnostic to Error.
 */
namespace TelvaRio.Adaptor.Model
{
    public enum TraceLevel
    {
        Diagnostic,
        Warning,
        Error
    }
}
