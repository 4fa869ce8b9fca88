// Stand-in for the Prism.Logging namespace (Prism.Core 7.x); the code imports it but uses no member.
namespace Prism.Logging
{
    internal static class LoggingNamespace
    {
    }
}
