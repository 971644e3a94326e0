// Stand-in for the NuGet package OpenTelemetry.Instrumentation.Quartz, which is not served here.
// No Quartz instrumentation is added; the builder is returned unchanged.
namespace OpenTelemetry.Trace
{
    public static class QuartzInstrumentationStandInExtensions
    {
        public static TracerProviderBuilder AddQuartzInstrumentation(this TracerProviderBuilder builder) => builder;
    }
}
