using Backend.Helpers;
using Backend.Helpers.Integration;
using Backend.Helpers.Quartz;
using Backend.Models.SystemDTO;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Text;

namespace Backend.Services
{
    /// <summary>
    /// Represents a hosted service responsible for preloading application data at startup.
    /// This service initializes and loads essential data into memory caches, ensuring
    /// fast access to critical information such as project configurations, Whatap settings,
    /// and other startup resources required by the application.
    /// </summary>
    /// <remarks>
    /// Implements <see cref="IHostedService"/> to integrate with the ASP.NET Core application lifecycle.
    /// The preloading process is typically triggered during application startup and may involve
    /// retrieving data from databases, external APIs, or caching mechanisms.
    /// </remarks>
    public class DataPreloadService : IHostedService
    {
        private readonly ILogger<DataPreloadService> _logger;
        private readonly IMemoryCache _memoryCache;
        private readonly IWhatapClient _whatapClient;
        private readonly Microsoft.Extensions.DependencyInjection.IServiceScopeFactory serviceScopeFactory;
        private readonly IUserOption _userOption;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPreloadService"/> class.
        /// This service is responsible for preloading application data at startup, ensuring that
        /// critical startup resources such as project configurations and Whatap settings are
        /// available in memory for fast access.
        /// </summary>        
        public DataPreloadService(ILogger<DataPreloadService> logger, IMemoryCache memoryCache,
            IWhatapClient whatapClient, IUserOption userOption, Microsoft.Extensions.DependencyInjection.IServiceScopeFactory serviceScopeFactory)
        {
            _logger = logger;
            _memoryCache = memoryCache;
            _whatapClient = whatapClient;
            _userOption = userOption;
            this.serviceScopeFactory = serviceScopeFactory;
        }

        /// <summary>
        /// Asynchronously starts the data preload service, initializing and loading required project and system
        /// information into memory.
        /// </summary>
        /// <remarks>This method is typically called during application startup to ensure that essential
        /// project and system data are cached in memory for subsequent operations. The method retrieves configuration
        /// settings, loads project information from the database, and, if available, initializes Whatap project
        /// information in the application's memory cache.</remarks>
        /// <param name="cancellationToken">A cancellation token passed by the host.</param>
        /// <returns>A task that represents the asynchronous start operation.</returns>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Data Preload Service is starting.");
            // A hosted service lives as long as the application, so the scoped ISystemService is
            // resolved from a scope created here. The scope is disposed when StartAsync returns,
            // so systemService must not be kept beyond this method.
            using var scope = serviceScopeFactory.CreateScope(); // Use serviceScopeFactory to create a scope
            var systemService = scope.ServiceProvider.GetRequiredService<ISystemService>();

            List<string> activeProjectList = new List<string>();
            string connectionString = _userOption.GetConnectionSettings("systemdb");
            using (var dc = new MySqlDbConnectForQuartz(connectionString))
            {
                dc.OpenConnectionSync();
                // Blocks until the list arrives. A failure surfaces wrapped in an
                // AggregateException and ends the host's start-up.
                activeProjectList = Task.Run(async () => await dc.GetActiveProjectList(string.Empty)).Result;
                dc.CloseConnectionSync();
            }

            // With an empty list the loop is skipped and the cache key stays unset, so readers of
            // "WhatapProjectInfoList" must handle its absence.
            if (activeProjectList.Count > 0)
            {
                foreach (var projectName in activeProjectList)
                {
                    var sb = new StringBuilder();
                    sb.Append(connectionString);
                    // The project name is appended directly, so the base string must end with a
                    // ';' for the result to parse. For example, "…;" + "database=" + "p1" ends in
                    // ";database=p1".
                    sb.Append("database=" + projectName);
                    ToolSetting toolSetting = systemService.GetToolSetting(sb.ToString());

                    // This is an ordinal, case-sensitive comparison, so "whatap" does not match.
                    if (toolSetting.Monitoring == "Whatap")
                    {
                        // The shared client's URL is overwritten for each matching project, and it
                        // keeps the value of the last project tried.
                        _whatapClient.WhatApUrl = toolSetting.WhatapUrl;
                        var modelList = await _whatapClient.GetProjectInfo(toolSetting.WhatapToken);

                        // A project whose monitoring service reports no projects is skipped, and
                        // the next active project is tried.
                        if (modelList.Data.Count == 0)
                            continue;

                        var cacheEntryOptions = new MemoryCacheEntryOptions();
                        // Default options set no expiration, so the entry stays until the cache
                        // evicts it or the process restarts.
                        _memoryCache.Set("WhatapProjectInfoList", modelList, cacheEntryOptions);
                        // Only the first project with data is cached. Later active projects are
                        // never queried.
                        break;
                    }
                }
            }
            _logger.LogInformation("Data Preload Service has finished loading data.");
        }

        /// <summary>
        /// Stops the data preload service.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token passed by the host.</param>
        /// <returns>A completed task.</returns>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Data Preload Service is stopping.");
            return Task.CompletedTask;
        }
    }
}
