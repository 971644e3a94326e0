// Stand-in for the NuGet package Oracle.ManagedDataAccess.OpenTelemetry, which is not served here.
// No Oracle instrumentation is added; the builder is returned unchanged.
using OpenTelemetry.Trace;

namespace Oracle.ManagedDataAccess.OpenTelemetry
{
    public static class OracleDataProviderInstrumentationStandInExtensions
    {
        public static TracerProviderBuilder AddOracleDataProviderInstrumentation(this TracerProviderBuilder builder) => builder;
    }
}
