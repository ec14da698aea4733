/*
 * Five levels ordered by rising severity, Trace 0 to Error 4.
 */
namespace GarvaRel.Shared
{
    public enum Severity
    {
        Trace,
        Verbose,
        Info,
        Warn,
        Error
    }
}
