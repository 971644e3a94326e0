using NLog;
using NLog.Web;

namespace Backend
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            Logger logger = LogManager.Setup().LoadConfigurationFromFile(Path.Combine(AppContext.BaseDirectory, "nlog.config")).GetCurrentClassLogger();
            try
            {
                using IHost host = CreateHostBuilder(args).Build();
                try
                {
                    await host.StartAsync();
                    await host.WaitForShutdownAsync();
                }
                finally
                {
                    // Quartz's dispatch thread is a foreground thread: the process ends once the scheduler is shut down.
                    await host.Services.GetRequiredService<Quartz.IScheduler>().Shutdown();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Stopped program because of exception");
                throw;
            }
            finally
            {
                LogManager.Shutdown();
            }
        }

        // The settings file is read from, and rewritten in (SystemRepository.AddOrUpdateAppSetting), the folder of the binary.
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseContentRoot(AppContext.BaseDirectory)
                .ConfigureAppConfiguration((context, config) =>
                    config.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appSettings.json"), optional: false, reloadOnChange: true)
                          .AddEnvironmentVariables())
                .ConfigureLogging(logging =>
                {
                    logging.ClearProviders();
                    logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Information);
                })
                .UseNLog()
                .UseDefaultServiceProvider(options =>
                {
                    options.ValidateScopes = false;
                    options.ValidateOnBuild = false;
                })
                .ConfigureWebHostDefaults(webBuilder => webBuilder.UseStartup<Startup>());
    }
}
