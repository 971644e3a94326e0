/*
 * Builds the web host's dependency container and request pipeline, and at startup also prepares
 * the database schema, a Quartz scheduler with recurring jobs, a Qdrant collection and local
 * helper processes. ConfigureServices runs first. It binds configuration sections and registers
 * services, clients and hosted services. It then blocks until the sysmon schema check ends,
 * creates and starts the scheduler into the _scheduler field, and launches the job registrations
 * and process starts as background tasks without awaiting them. Configure then orders the
 * middleware and hands that same _scheduler to the CrystalQuartz panel. Each job registration
 * looks up its JobKey first and schedules only when the key is absent.
 */
using AutoMapper;

using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Helpers.Quartz;
using Backend.Repositories;
using Backend.Services;

using CrystalQuartz.AspNetCore;

using Mscc.GenerativeAI.Web;

using NLog;

using Npgsql;

using OpenAI;

using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Quartz.Spi;

using Qdrant.Client;
using Qdrant.Client.Grpc;

using OllamaSharp;

using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

using Asp.Versioning.ApiExplorer;
using Backend.Helpers.Integration;
using Backend.Models.Common;
using Microsoft.AspNetCore.ConcurrencyLimiter;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.IdentityModel.Tokens;
using Microsoft.SemanticKernel;
using OpenTelemetry.Exporter;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using Oracle.ManagedDataAccess.OpenTelemetry;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Backend
{
    /// <summary>
    /// The runtime calls ConfigureServices before Configure, and that order is required here
    /// because Configure reads the _scheduler field that ConfigureServices fills.
    /// </summary>
    public class Startup(IConfiguration configuration, IWebHostEnvironment webHostEnvironment)
    {
        /// <summary>
        /// Has a setter, so holders of the Startup instance can swap it. The JWT and OTLP option
        /// lambdas read this property when their options are first built, not at registration time.
        /// </summary>
        public IConfiguration Configuration { get; set; } = configuration;

        /// <summary>
        /// Supplies WebRootPath, under which the bundled Jaeger, Selenium and JMeter files are
        /// looked up in template/program or JMIntegrationMgmt/Lib.
        /// </summary>
        private readonly IWebHostEnvironment _webHostEnvironment = webHostEnvironment;
        /// <summary>
        /// NLog logger used by the job-registration and launcher methods. Scheduler creation writes
        /// to the console instead, and the Qdrant setup uses the ASP.NET Core logger.
        /// </summary>
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set once by GetSchedulerAsync during ConfigureServices and read by the CrystalQuartz
        /// lambda in Configure. It is null when scheduler creation fails, because that method
        /// returns null after printing the error.
        /// </summary>
        private IScheduler _scheduler = null!;

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // AllowSynchronousIO lets code make blocking Read/Write calls on the request and
            // response streams. Without it, Kestrel and IIS throw InvalidOperationException on
            // such calls.
            services.Configure<KestrelServerOptions>(options => { options.AllowSynchronousIO = true; });
            services.Configure<IISServerOptions>(options => { options.AllowSynchronousIO = true; });
            // ForwardClientCertificate makes the IIS module pass the client certificate on to the
            // app. AutomaticAuthentication lets the IIS integration set HttpContext.User without
            // an explicit challenge.
            services.Configure<IISOptions>(options =>
            {
                options.ForwardClientCertificate = true;
                options.AutomaticAuthentication = true;
            });

            // Feeds UseConcurrencyLimiter in Configure: at most 100 requests run at once and 10
            // more may wait. For example, the 111th simultaneous request is rejected at once (503
            // by default) rather than queued.
            services.AddQueuePolicy(options =>
            {
                options.MaxConcurrentRequests = 100;
                options.RequestQueueLimit = 10;
            });

            // The default policy is applied by the unnamed app.UseCors() call and accepts every
            // origin, header and method. AllowAnyOrigin cannot be combined with AllowCredentials,
            // so credentialed cross-origin requests fall outside it.
            services.AddCors(opt => { opt.AddDefaultPolicy(policy => { policy.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod(); }); });
            services.AddMemoryCache();
            // With this suppression, non-nullable reference-type model properties are not treated
            // as [Required]. A missing value binds as null instead of producing a validation 400.
            services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);

            //controller 클래스 소스에서 IHtttpClientFactory를 사용할 수 있게 한다
            services.AddHttpContextAccessor();
            // Named client for IHttpClientFactory: a call through it may run up to five minutes
            // before timing out. The pooled handler is reused for thirty minutes before rotation,
            // so DNS changes reach this client only after a rotation.
            services.AddHttpClient("MyApiClient", client => { client.Timeout = TimeSpan.FromMinutes(5); }).SetHandlerLifetime(TimeSpan.FromMinutes(30)); // 핸들러 수명 설정

            //AntiForgety 토큰 body,header 값 설정
            services.AddAntiforgery(options => { options.HeaderName = "X-CSRF-TOKEN"; });
            services.AddSingleton<IUriService>(o =>
            {
                IHttpContextAccessor accessor = o.GetRequiredService<IHttpContextAccessor>();
                HttpRequest request = accessor.HttpContext.Request;
                string uri = $"{request.Scheme}://{request.Host.ToUriComponent()}";
                return new UriService(uri);
            });

            // Both the default authenticate and challenge schemes are "Bearer". [Authorize]
            // endpoints therefore read the Authorization header token and answer 401 when it is
            // missing or invalid.
            services.AddAuthentication(x =>
                {
                    x.DefaultAuthenticateScheme = "Bearer";
                    x.DefaultChallengeScheme = "Bearer";
                })
                .AddJwtBearer(x =>
                {
                    // SaveToken keeps the raw token in the authentication properties, so it can be
                    // read back later with GetTokenAsync.
                    x.RequireHttpsMetadata = false;
                    x.SaveToken = true;
                    // Issuer, audience, signature and lifetime are all checked against JwtSetting
                    // values, and the signing key is the ASCII bytes of securityKey. A missing
                    // securityKey throws when these options are built. ClockSkew of one minute
                    // means a token whose exp is 10:00:00 is still accepted until 10:01:00.
                    x.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidateIssuer = true,
                        ValidIssuer = Configuration["JwtSetting:validIssuer"],
                        ValidateIssuerSigningKey = true,
                        IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(Configuration["JwtSetting:securityKey"])),
                        ValidAudience = Configuration["JwtSetting:validAudience"],
                        ValidateAudience = true,
                        ValidateLifetime = true,
                        ClockSkew = TimeSpan.FromMinutes(1),
                    };
                });

            // Scans every assembly loaded into the AppDomain at this moment for mapping profiles;
            // an assembly loaded later is not scanned.
            services.AddAutoMapper(AppDomain.CurrentDomain.GetAssemblies());

            #region "AppSettings"

            // Binds options objects. The same ConnectionStrings section is also passed directly to
            // the schema check and the job registrations below, which read its systemdb and sysmon
            // entries.
            IConfigurationSection connectionStringSection = Configuration.GetSection("ConnectionStrings");
            services.Configure<ConnectionSettings>(connectionStringSection);

            IConfigurationSection appsetting = Configuration.GetSection("AppSettings");
            services.Configure<AppSettings>(appsetting);

            IConfigurationSection geminiConfig = Configuration.GetSection("Gemini");
            services.Configure<GeminiSettings>(geminiConfig);

            #endregion

            #region helper

            // Singletons: one instance is shared by all requests for the app's lifetime, so any
            // state they keep is cross-request. The license manager is scoped, one per request.
            services.AddSingleton<IConcurrentUserCalculation, ConcurrentUserCalculation>();
            services.AddSingleton<IUserOption, UserOption>();
            services.AddScoped<Helpers.License.ILicenseManager, Helpers.License.LicenseManager>();

            #endregion

            #region repository / service

            // 서비스 등록
            _ = services.AddScoped<IEmailService, EmailService>();

            // 유저 서비스 등록
            _ = services.AddScoped<IUserService, UserService>();
            // Scoped lifetime gives each HTTP request its own service and repository instances.
            // These should be consumed only from scoped or transient types, since a singleton
            // injecting one would capture it from the root scope.
            _ = services.AddScoped<IUserRepository, UserRepository>();

            // 유저 서비스 등록
            _ = services.AddScoped<IServiceService, ServiceService>();
            _ = services.AddScoped<IServiceRepository, ServiceRepository>();

            // 서비스 테스트 등록
            _ = services.AddScoped<IServiceTestService, ServiceTestService>();
            _ = services.AddScoped<IServiceTestRepository, ServiceTestRepository>();

            // 시스템 서비스 등록
            _ = services.AddScoped<ISystemService, SystemService>();
            _ = services.AddScoped<ISystemRepository, SystemRepository>();

            //Tuning 테스트 등록
            _ = services.AddScoped<ITuningService, TuningService>();
            _ = services.AddScoped<ITuningRepository, TuniningRepository>();

            // rest builder 서비스 서비스
            _ = services.AddScoped<IRestBuilderService, RestBuilderService>();
            _ = services.AddScoped<IRestBuilderRepository, RestBuilderRepository>();

            // message replay 서비스
            _ = services.AddScoped<IMessageReplayService, MessageReplayService>();
            _ = services.AddScoped<IMessageReplayRepository, MessageReplayRepository>();

            _ = services.AddScoped<IDefectService, DefectService>();
            _ = services.AddScoped<IDefectRepository, DefectRepository>();

            // Test 서비스 서비스
            _ = services.AddScoped<ITestService, TestService>();
            _ = services.AddScoped<ITestRepository, TestRepository>();

            // 개별 Test 서비스 서비스
            _ = services.AddScoped<ISubTestService, SubTestService>();
            _ = services.AddScoped<ISubTestRepository, SubTestRepository>();

            // 유저 Test 파일서비스
            _ = services.AddScoped<IFileService, FileService>();
            _ = services.AddScoped<IFileRepository, FileRepository>();

            // 자동 Rest Builder 서비스
            _ = services.AddScoped<IAutoRestService, AutoRestService>();

            _ = services.AddScoped<IJmeterService, JmeterService>();
            _ = services.AddScoped<IJmeterRepository, JmeterRepository>();

            _ = services.AddScoped<ILoadRunnerService, LoadRunnerService>();
            _ = services.AddScoped<ILoadRunnerRepository, LoadRunnerRepository>();
            _ = services.AddScoped<IMySqldbConnect, MySqldbConnect>();
            _ = services.AddScoped<IMdbdbConnect, MdbdbConnect>();
            _ = services.AddScoped<IMonitorService, MonitorService>();
            _ = services.AddScoped<IMonitorRepository, MonitorRepository>();

            _ = services.AddScoped<IScenarioTestService, ScenarioTestService>();
            _ = services.AddScoped<IScenarioTestRepository, ScenarioTestRepository>();

            _ = services.AddScoped<IDashboardService, DashboardService>();
            _ = services.AddScoped<IDashboardRepository, DashboardRepository>();

            // token 서비스
            _ = services.AddScoped<ITokenService, TokenService>();

            // influx db 서비스
            _ = services.AddScoped<Backend.Services.IInfluxDBService, Backend.Services.InfluxDBService>();

            // operational readiness test 서비스
            _ = services.AddScoped<IOperationalReadinessTestService, OperationalReadinessTestService>();
            _ = services.AddScoped<IOperationalReadinessTestRepository, OperationalReadinessTestRepository>();

            // report 서비스
            _ = services.AddScoped<IReportService, ReportService>();

            services.AddScoped<IWebProxyManager, WebProxyManager>();

            #endregion

            // Registered here as a singleton for request code. The scheduler's private container
            // in GetSchedulerAsync registers it again as scoped, so jobs and controllers never
            // share an instance.
            services.AddSingleton<IWhatapClient, WhatapClient>();
            services.AddSingleton<TimerManager>();

            #region Signalr

            // Detailed errors send hub-method exception messages to the calling client instead of
            // a generic error text.
            services.AddSignalR(hubOptions => { hubOptions.EnableDetailedErrors = true; });

            // Extends the default list of compressible MIME types with application/octet-stream.
            services.AddResponseCompression(opts => { opts.MimeTypes = ResponseCompressionDefaults.MimeTypes.Concat(new[] { "application/octet-stream" }); });

            #endregion

            #region OpenAI

            string? openAIActive = Configuration["OpenAI:Active"];
            string? openAIApiKey = Configuration["OpenAI:ApiKey"];

            #endregion

            #region ollama

            string? ollamaActive = Configuration["Ollama:Active"];
            // Falls back to the local default Ollama address when Ollama:Endpoint is absent.
            string? ollamaEndpoint = Configuration["Ollama:Endpoint"] ?? "http://localhost:11434";

            #endregion

            #region Gemini

            string? geminiActive = Configuration["Gemini:Active"];

            #endregion

            #region Qdrant

            // Qdrant:Endpoint is required: a null value makes the Uri constructor below throw,
            // which stops ConfigureServices. Only the host part of this Uri is used later.
            string? active = Configuration["Qdrant:Active"];
            string? endpoint = Configuration["Qdrant:Endpoint"];
            string? apiKey = Configuration["Qdrant:ApiKey"];

            Uri uri = new Uri(endpoint!);

            #endregion

            #region OpenAI

            // The factory runs on first resolution with the key captured above, so the key is
            // fixed for the process lifetime. The single client is shared by every scoped
            // OpenAIService.
            services.AddSingleton<OpenAIClient>(serviceProvider =>
            {
                string apiKey = openAIApiKey;

                return new OpenAIClient(apiKey);
            });

            services.AddScoped<IOpenAIService, OpenAIService>();

            #endregion

            #region Gemini

            // Registers the Gemini client from the same Gemini section already bound to
            // GeminiSettings above.
            services.AddGenerativeAI(Configuration.GetSection("Gemini"));
            services.AddScoped<IGeminiService, GeminiService>();

            #endregion

            #region ollama

            // Built eagerly rather than through a factory, so this one instance is returned to
            // every resolver and exists even if nothing ever asks for it.
            OllamaApiClient ollamaClient = new OllamaApiClient(ollamaEndpoint);
            services.AddSingleton<OllamaApiClient>(sp => ollamaClient);
            services.AddScoped<IOllamaService, OllamaService>();
            // Typed client: GitCodeRetrievalService is created transiently with an HttpClient
            // supplied by the factory's handler pool.
            services.AddHttpClient<GitCodeRetrievalService>();

            #endregion

            #region Qdrant

            QdrantClient client = new QdrantClient(uri.Host, 6334, true, apiKey);
            services.AddSingleton<QdrantClient>(sp => client);
            services.AddHttpClient<GitCodeRetrievalService>();

            #endregion

            // Concrete types with no interface, so consumers must inject these classes directly.
            services.AddScoped<ExceptionAnalyzerService>();
            services.AddScoped<MySQLSearchService>();
            services.AddScoped<StackTraceParserService>();
            services.AddScoped<ServiceNameExtractor>();

            // 서비스 등록
            _ = services.AddScoped<IMetricTrendAnalyzerService, MetricTrendAnalyzerService>();
            _ = services.AddScoped<IMetricTrendAnalyzerRepository, MetricTrendAnalyzerRepository>();

            // Transient: every resolution builds a new Kernel over the resolving provider, so
            // plugins or settings added to one instance do not carry over to another.
            services.AddTransient(serviceProvider => new Kernel(serviceProvider));

            #region "Validation check"

            // Runs the async check on a pool thread and blocks until it ends, so the sysmon schema
            // exists before the jobs that use it are scheduled. A failure surfaces as an
            // AggregateException from Wait and aborts ConfigureServices.
            Task.Run(() => ValidateSchema(connectionStringSection)).Wait();

            #endregion

            #region Scheduler

            // Must run before the registrations below, which all use this instance. The same
            // object also goes into the app container, so controllers can inject IScheduler.
            _scheduler = GetSchedulerAsync(Configuration);
            services.AddSingleton(_scheduler);

            // Each registration runs on its own pool thread and is not awaited, so
            // ConfigureServices moves on at once. They use distinct JobKeys, so running them
            // concurrently does not collide, and each one catches and logs its own errors.
            Task.Run(() => ReleaseAgentJob(_scheduler, connectionStringSection));
            Task.Run(() => UpdateMonitoringStatisticsJob(_scheduler, connectionStringSection));
            Task.Run(() => UpdateTuningHistorySummaryJob(_scheduler, connectionStringSection));
            Task.Run(() => UpdateDefectHistorySummaryJob(_scheduler, connectionStringSection));
            Task.Run(() => UpdateScenarioTestHistorySummaryJob(_scheduler, connectionStringSection));
            Task.Run(() => UpdateServiceTestHistorySummaryJob(_scheduler, connectionStringSection));
            Task.Run(() => UpdateOperationalReadinessTestHistorySummaryJob(_scheduler, connectionStringSection));
            Task.Run(() => SendAlertJob(_scheduler, connectionStringSection));
            Task.Run(() => UpdateAgentCpuUsageJob(_scheduler, connectionStringSection));


            #endregion



            // The "v1" document name must match the /swagger/v1/swagger.json path given to
            // UseSwaggerUI in Configure.
            services.AddSwaggerGen(c =>
            {
                c.EnableAnnotations();
                c.SwaggerDoc(
                    "v1",
                    new()
                    {
                        Version = "v1",
                        Title = "TestManager API",
                        Description = "TestManager",
                        TermsOfService = new("http://203.0.113.10"),
                        Contact = new()
                        {
                            Name = "Sample Vendor",
                            Email = "contact@vendor.example",
                            Url = new("http://203.0.113.10"),
                        },
                    }
                );

                // Operation IDs are the action's C# method name, so two actions with the same
                // method name in different controllers get the same ID. Without a MethodInfo, the
                // ID is left unset.
                c.CustomOperationIds(apiDesc => apiDesc.TryGetMethodInfo(out MethodInfo? mi) ? mi.Name : null);
            });

            #region Trace / Metric

            // AlwaysOnSampler records every trace, and spans are exported over OTLP to the
            // "jaeger" connection string. That string is read when the exporter is built; a
            // missing one makes new Uri throw. Only activities from a source named "TestManager"
            // or from the listed instrumentations are collected.
            services.AddOpenTelemetry()
                .WithTracing(builder =>
                    builder.AddSource("TestManager")
                        .SetResourceBuilder(
                            ResourceBuilder.CreateDefault()
                                .AddService("TestManager"))
                        .SetSampler(new AlwaysOnSampler())
                        .AddHttpClientInstrumentation()
                        .AddAspNetCoreInstrumentation()
                        .AddQuartzInstrumentation()
                        .AddNpgsql()
                        .AddOracleDataProviderInstrumentation()
                        .AddOtlpExporter(opts =>
                        {
                            opts.Endpoint = new Uri(Configuration.GetConnectionString("jaeger"));
                        }))
                .WithMetrics(metrics =>
                    metrics
                        .AddAspNetCoreInstrumentation()
                        .AddHttpClientInstrumentation()
                        .AddRuntimeInstrumentation());

            #endregion

            // The format 'v'VVV turns API version 1.0 into group name "v1".
            // SubstituteApiVersionInUrl replaces the route's version parameter with that value in
            // the described URLs.
            services.AddApiVersioning()
                    .AddApiExplorer(options =>
                    {
                        options.GroupNameFormat = "'v'VVV";
                        options.SubstituteApiVersionInUrl = true;
                    });

            // Hosted services start after the container is built, in this registration order.
            services.AddHostedService<DataPreloadService>();
            services.AddHostedService<ServerMonitoringService>();
            services.AddHostedService<AnomalyPredictionService>();

            // Jaeger
            _ = Task.Run(async () => await RunJaegerAsync());

            // The indexer yields null when AppSettings:SeleniumHub is absent, and ToString on null
            // throws, so the key must exist. Only the exact value "Y" starts the hub.
            string seleniumHub = Configuration["AppSettings:SeleniumHub"].ToString();
            if (seleniumHub == "Y")
            {
                //Selenium Grid java -jar selenium-server-4.8.1.jar hub
                _ = Task.Run(async () => await RunSeleniumHubAsync());
            }

            // The static overload repeats the Jaeger probe and launch, taking the web root as an
            // argument instead of reading the field.
            _ = Task.Run(async () => await RunJaegerAsync(_webHostEnvironment.WebRootPath));


            // The working directory and AppContext.BaseDirectory can differ; the sysmon.sql lookup
            // in ValidateSchema relies on BaseDirectory.
            Console.WriteLine($"ContentRootPath: {Environment.CurrentDirectory}");
            Console.WriteLine($"BaseDirectory: {AppContext.BaseDirectory}");
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // First in the pipeline, so the 100-running/10-queued limit counts every request,
            // including static files and Swagger.
            app.UseConcurrencyLimiter();

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // Added after the developer page, so it sits inside that page and sees exceptions
            // first; the developer page shows only what escapes it.
            app.ConfigureCustomExceptionMiddleware();

            app.UseMiddleware<UserContextLoggingMiddleware>();


            // ContentRootPath is itself a directory, but FileInfo.DirectoryName returns its
            // parent. The "project" folder is therefore created beside the content root: for
            // /app/Backend it is /app/project.
            FileInfo fi_csd = new FileInfo(env.ContentRootPath);
            if (!Directory.Exists(Path.Combine(fi_csd.DirectoryName!, "project")))
            {
                _ = Directory.CreateDirectory(Path.Combine(fi_csd.DirectoryName!, "project"));
            }

            // Clearing the defaults leaves only "swagger", so a directory request is rewritten to
            // <dir>/swagger when that file exists in wwwroot. UseDefaultFiles only rewrites the
            // path, so it must precede UseStaticFiles.
            DefaultFilesOptions options = new DefaultFilesOptions();
            options.DefaultFileNames.Clear();
            options.DefaultFileNames.Add("swagger");
            app.UseDefaultFiles(options);

            app.UseStaticFiles();
            app.UseStaticFiles();
            // Both branches serve the project folder under /project. On any other OS the folder is
            // still created above but not served.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new PhysicalFileProvider(Path.Combine(fi_csd.DirectoryName!, "project")),
                    RequestPath = "/project",
                });
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new PhysicalFileProvider(Path.Combine(fi_csd.DirectoryName!, "project")),
                    RequestPath = "/project",
                });
            }

            app.UseSwagger();
            app.UseSwaggerUI(c => { c.SwaggerEndpoint("/swagger/v1/swagger.json", "Backend V1"); });

            // root로 접근하면 swagger로 redirect 처리
            app.Use(async (context, next) =>
            {
                // Runs before UseRouting, so a request for "/" is redirected (302) to the Swagger
                // UI. It never reaches the default route, which would otherwise map it to
                // User/Index.
                if (context.Request.Path == "/")
                {
                    context.Response.Redirect("/swagger/index.html");
                    return;
                }

                await next();
            });

            app.UseRouting();

            // Sits between UseRouting and the auth calls, so preflight requests are answered
            // before authentication can reject them.
            app.UseCors();

            // Authentication must precede Authorization, which checks the user built from the
            // bearer token.
            app.UseAuthentication();
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllerRoute("default", "{controller=User}/{action=Index}/{id?}");
                // Each SignalR hub listens on its own fixed path; clients must connect to exactly
                // these paths.
                endpoints.MapHub<JmeterChartHub>("/jmeter-chart");
                endpoints.MapHub<ServerSummaryChartHub>("/server-summary-chart");
                endpoints.MapHub<ServerDetailChartHub>("/server-detail-chart");
                endpoints.MapHub<AnormalyDetectionConsoleHub>("/anormaly-detection-console");
                endpoints.MapHub<NotificationHub>("/notification");
                endpoints.MapHub<ChatHub>("/chat");
            });


            // CrystalQuartz calls this lambda to get the scheduler built in ConfigureServices, the
            // same instance registered in the container.
            app.UseCrystalQuartz(() => _scheduler);

            // Ping frames every two minutes keep idle WebSocket connections carrying traffic.
            WebSocketOptions webSocketOptions = new WebSocketOptions
            {
                KeepAliveInterval = TimeSpan.FromMinutes(2),
            };

            app.UseWebSockets(webSocketOptions);

            // Not awaited, so startup completes before the collection is checked. Early requests
            // may reach Qdrant before the collection exists.
            _ = Task.Run(async () => await InitializeQdrantCollections(app));
        }
        /// <summary>
        /// Ensures the exception collection exists. Any failure of GetCollectionInfoAsync, not only
        /// "not found", leads to a create attempt using the configured vector size and cosine
        /// distance. The outer catch logs and rethrows into the discarded task, so a failure is
        /// visible only in the log. The vector size must equal the length of the embeddings later
        /// stored there.
        /// </summary>
        private async Task InitializeQdrantCollections(IApplicationBuilder app)
        {
            ILogger<Program> logger = app.ApplicationServices.GetRequiredService<ILogger<Program>>();
            IConfiguration? config = app.ApplicationServices.GetRequiredService<IConfiguration>();
            QdrantClient? client = app.ApplicationServices.GetRequiredService<QdrantClient>();

            string? collectionName = config["Qdrant:ExceptionCollectionName"] ?? "exception_knowledge";
            // Absent key gives 768; a non-integer value makes GetValue throw, which the catch
            // below does not cover because it happens before the try.
            int vectorSize = config.GetValue<int>("Qdrant:VectorSize", 768);

            try
            {
                try
                {
                    await client.GetCollectionInfoAsync(collectionName);
                    logger.LogInformation("Collection exists: {Name}", collectionName);
                }
                catch
                {
                    await client.CreateCollectionAsync(
                        collectionName,
                        new VectorParams { Size = (ulong)vectorSize, Distance = Distance.Cosine }
                    );
                    logger.LogInformation("Collection created: {Name}", collectionName);
                }

                logger.LogInformation("✅ System Ready - Git API Integration Enabled");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Initialization failed");
                throw;
            }
        }


        /// <summary>
        /// Runs synchronously, waiting on GetScheduler().Result. Jobs get dependencies from a
        /// private container built here, not from the app's container: TestManagerJobFactory
        /// receives only this provider, so anything a job needs must appear in this list. The
        /// scheduler is started before any job is added, so each trigger becomes active as soon as
        /// it is scheduled. On any exception it prints the error and returns null.
        /// </summary>
        private static IScheduler GetSchedulerAsync(IConfiguration config)
        {
            try
            {
                //Scheduler 작업 Servicd 의존성 시점을 해결하기 위해 Service 등록
                //https://stackoverflow.com/questions/69870787/how-to-register-ijob-in-dependency-injection-container-for-quartz-net
                ServiceCollection services = new ServiceCollection();
                _ = services.AddHttpClient().AddScoped<ServiceTestJob>()
                    .AddScoped<ScenarioTestJob>()
                    .AddScoped<PerfTestJob>()
                    .AddScoped<ReleaseAgentJob>()
                    .AddScoped<UpdateMonitoringStatisticsJob>()
                    .AddScoped<UpdateTuningHistorySummaryJob>()
                    .AddScoped<UpdateDefectHistorySummaryJob>()
                    .AddScoped<UpdateScenarioTestHistorySummaryJob>()
                    .AddScoped<UpdateServiceTestHistorySummaryJob>()
                    .AddScoped<UpdateOperationalReadinessTestHistorySummaryJob>()
                    .AddScoped<UpdateAgentCpuUsageJob>()
                    .AddScoped<SendDailyStatusReportJob>()
                    .AddScoped<SaveHostUsageJob>()
                    .AddScoped<SaveWhatapApmDetailJob>()
                    .AddScoped<SendAlertJob>()
                    .AddScoped<IQuartzService, QuartzService>()
                    .AddScoped<IQuartzRepository, QuartzRepository>()
                    .AddScoped<IWhatapClient, WhatapClient>();

                ServiceProvider serviceProvider = services.BuildServiceProvider();

                // Properties come straight from the Quartz configuration section; an empty section
                // leaves StdSchedulerFactory on its built-in defaults.
                NameValueCollection properties = ParseQuartzConfig(config);

                StdSchedulerFactory factory = new StdSchedulerFactory(properties);
                IScheduler scheduler = factory.GetScheduler().Result;

                // GroupMatcher AnyGroup attaches the listener to every job in every group,
                // including the ones registered below.
                scheduler.ListenerManager.AddJobListener(new TestManagerListener(), GroupMatcher<JobKey>.AnyGroup());
                scheduler.JobFactory = new TestManagerJobFactory(serviceProvider);
                scheduler.Start();

                return scheduler;
            }
            catch (Exception e)
            {
                Console.WriteLine($"GetSchedulerAsync Error : {e.InnerException?.Message ?? $"{e.Message}\r\n{e.StackTrace}"}");
            }

            return null;
        }

        /// <summary>
        /// Looks up schemas through the systemdb connection and builds "sysmon" only when it is
        /// missing. It creates the schema, reconnects with the sysmon connection string, calls
        /// CreateTable, then runs Schema/sysmon.sql from the output directory. An existing sysmon
        /// schema is left untouched, and the SQL file must ship with the build output.
        /// </summary>
        private static async Task ValidateSchema(IConfigurationSection connectionString)
        {
            using MySqlDbConnectForQuartz dc = new MySqlDbConnectForQuartz(connectionString.GetValue<string>("systemdb"));
            List<string> lists = await dc.GetSchemaList();
            if (!lists.Exists(x => x == "sysmon"))
            {
                _ = await dc.CreateSchema("sysmon");
                using MySqlDbConnectForQuartz dc1 = new MySqlDbConnectForQuartz(connectionString.GetValue<string>("sysmon"));
                _ = await dc1.CreateTable("sysmon");
                _ = await dc1.NonQueryAsync(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema", "sysmon.sql")));
            }
        }

        /// <summary>
        /// RegularAgentCheckJob 동록
        /// 최초 1회 만 실행되어야 하므로 이곳에서 호출한다.
        /// </summary>
        /// <returns></returns>
        private async Task ReleaseAgentJob(IScheduler _scheduler, IConfigurationSection connectionString)
        {
            // Schedules only when the JobKey RegularAgentCheck/perfTest is absent; ScheduleJob
            // throws ObjectAlreadyExistsException for a key already stored. The job's data map
            // carries the systemdb connection string and testTool "JM". The trigger shares the
            // job's name and group, fires immediately and then every 600 seconds.
            try
            {
                IJobDetail? RegularAgentCheck = await _scheduler.GetJobDetail(new JobKey("RegularAgentCheck", "perfTest"));
                if (RegularAgentCheck == null)
                {
                    IJobDetail? job = JobBuilder.Create<ReleaseAgentJob>()
                        .WithIdentity("RegularAgentCheck", "perfTest")
                        .StoreDurably() // Job이 trigger Otherwise 없이 Scheduler에 상주
                        .UsingJobData("connectionString", connectionString.GetValue<string>("systemdb"))
                        .UsingJobData("testTool", "JM")
                        .Build();

                    ITrigger? trigger = TriggerBuilder.Create()
                        .WithIdentity("RegularAgentCheck", "perfTest")
                        .WithSimpleSchedule(x => x.WithIntervalInSeconds(600).RepeatForever()) //10분마다 동작
                        .Build();

                    // Stores the job and its trigger together. StoreDurably keeps the job stored
                    // even if its trigger is later removed.
                    await _scheduler.ScheduleJob(job, trigger);
                }
            }
            catch (Exception ex)
            {
                // Logs the inner exception's message alone when there is one, otherwise message
                // plus stack trace. Either way the method completes normally, so the Task.Run that
                // started it ends without a fault.
                _logger.Error($"ReleaseAgentJob Error: {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
            }
        }

        /// <summary>
        /// UpdateMonitoringStatisticsJob 동록
        /// 최초 1회 만 실행되어야 하므로 이곳에서 호출한다.
        /// </summary>
        /// <returns></returns>
        private async Task UpdateMonitoringStatisticsJob(IScheduler _scheduler, IConfigurationSection connectionString)
        {
            // Same check-then-schedule pattern, but the data map gets the sysmon connection string
            // rather than systemdb, and the trigger repeats every 300 seconds.
            try
            {
                IJobDetail? UpdateMonitoringStatistics = await _scheduler.GetJobDetail(new JobKey("UpdateMonitoringStatistics", "monitor"));
                if (UpdateMonitoringStatistics == null)
                {
                    IJobDetail? job = JobBuilder.Create<UpdateMonitoringStatisticsJob>()
                        .WithIdentity("UpdateMonitoringStatistics", "monitor")
                        .StoreDurably() // Job이 trigger Otherwise 없이 Scheduler에 상주
                        .UsingJobData("connectionString", connectionString.GetValue<string>("sysmon"))
                        .Build();

                    ITrigger? trigger = TriggerBuilder.Create()
                        .WithIdentity("UpdateMonitoringStatistics", "monitor")
                        .WithSimpleSchedule(x => x.WithIntervalInSeconds(300).RepeatForever()) //300초(5분) 마다 동작
                        .Build();

                    await _scheduler.ScheduleJob(job, trigger);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"UpdateMonitoringStatisticsJob Error: {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
            }
        }

        /// <summary>
        /// UpdateTuningHistorySummaryJob 동록
        /// 최초 1회 만 실행되어야 하므로 이곳에서 호출한다.
        /// </summary>
        /// <returns></returns>
        private async Task UpdateTuningHistorySummaryJob(IScheduler _scheduler, IConfigurationSection connectionString)
        {
            // Same pattern with systemdb and a 60-second interval. The job is kept in group
            // "scenarioTest", so lookups, pauses or deletes must use that group.
            try
            {
                IJobDetail? UpdateTuningHistorySummary = await _scheduler.GetJobDetail(new JobKey("UpdateTuningHistorySummary", "scenarioTest"));
                if (UpdateTuningHistorySummary == null)
                {
                    IJobDetail? job = JobBuilder.Create<UpdateTuningHistorySummaryJob>()
                        .WithIdentity("UpdateTuningHistorySummary", "scenarioTest")
                        .StoreDurably() // Job이 trigger Otherwise 없이 Scheduler에 상주
                        .UsingJobData("connectionString", connectionString.GetValue<string>("systemdb"))
                        .Build();

                    ITrigger? trigger = TriggerBuilder.Create()
                        .WithIdentity("UpdateTuningHistorySummary", "scenarioTest")
                        .WithSimpleSchedule(x => x.WithIntervalInSeconds(60).RepeatForever()) //60마다 동작
                        .Build();

                    await _scheduler.ScheduleJob(job, trigger);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"UpdateTuningHistorySummary Error: {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
            }
        }

        /// <summary>
        /// UpdateDefectHistorySummaryJob 동록
        /// 최초 1회 만 실행되어야 하므로 이곳에서 호출한다.
        /// </summary>
        /// <returns></returns>
        private async Task UpdateDefectHistorySummaryJob(IScheduler _scheduler, IConfigurationSection connectionString)
        {
            // Same pattern: group "perfTest", systemdb connection, 60-second repeat.
            try
            {
                IJobDetail? UpdateDefectHistorySummary = await _scheduler.GetJobDetail(new JobKey("UpdateDefectHistorySummary", "perfTest"));
                if (UpdateDefectHistorySummary == null)
                {
                    IJobDetail? job = JobBuilder.Create<UpdateDefectHistorySummaryJob>()
                        .WithIdentity("UpdateDefectHistorySummary", "perfTest")
                        .StoreDurably() // Job이 trigger Otherwise 없이 Scheduler에 상주
                        .UsingJobData("connectionString", connectionString.GetValue<string>("systemdb"))
                        .Build();

                    ITrigger? trigger = TriggerBuilder.Create()
                        .WithIdentity("UpdateDefectHistorySummary", "perfTest")
                        .WithSimpleSchedule(x => x.WithIntervalInSeconds(60).RepeatForever()) //60마다 동작
                        .Build();

                    await _scheduler.ScheduleJob(job, trigger);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"UpdateDefectHistorySummary Error: {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
            }
        }

        /// <summary>
        /// UpdateScenarioTestHistorySummaryJob 동록
        /// 최초 1회 만 실행되어야 하므로 이곳에서 호출한다.
        /// </summary>
        /// <returns></returns>
        private async Task UpdateScenarioTestHistorySummaryJob(IScheduler _scheduler, IConfigurationSection connectionString)
        {
            // Same pattern: group "scenarioTest", systemdb connection, 60-second repeat.
            try
            {
                IJobDetail? UpdateScenarioTestHistorySummary = await _scheduler.GetJobDetail(new JobKey("UpdateScenarioTestHistorySummary", "scenarioTest"));
                if (UpdateScenarioTestHistorySummary == null)
                {
                    IJobDetail? job = JobBuilder.Create<UpdateScenarioTestHistorySummaryJob>()
                        .WithIdentity("UpdateScenarioTestHistorySummary", "scenarioTest")
                        .StoreDurably() // Job이 trigger Otherwise 없이 Scheduler에 상주
                        .UsingJobData("connectionString", connectionString.GetValue<string>("systemdb"))
                        .Build();

                    ITrigger? trigger = TriggerBuilder.Create()
                        .WithIdentity("UpdateScenarioTestHistorySummary", "scenarioTest")
                        .WithSimpleSchedule(x => x.WithIntervalInSeconds(60).RepeatForever()) //60마다 동작
                        .Build();

                    await _scheduler.ScheduleJob(job, trigger);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"UpdateScenarioTestHistorySummaryJob Error: {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
            }
        }

        /// <summary>
        /// UpdateServiceTestHistorySummaryJob 동록
        /// 최초 1회 만 실행되어야 하므로 이곳에서 호출한다.
        /// </summary>
        /// <returns></returns>
        private async Task UpdateServiceTestHistorySummaryJob(IScheduler _scheduler, IConfigurationSection connectionString)
        {
            // Same pattern: group "serviceTest", systemdb connection, 60-second repeat.
            try
            {
                IJobDetail? UpdateServiceTestHistorySummary = await _scheduler.GetJobDetail(new JobKey("UpdateServiceTestHistorySummary", "serviceTest"));
                if (UpdateServiceTestHistorySummary == null)
                {
                    IJobDetail? job = JobBuilder.Create<UpdateServiceTestHistorySummaryJob>()
                        .WithIdentity("UpdateServiceTestHistorySummary", "serviceTest")
                        .StoreDurably() // Job이 trigger Otherwise 없이 Scheduler에 상주
                        .UsingJobData("connectionString", connectionString.GetValue<string>("systemdb"))
                        .Build();

                    // 1분이 60초마다 실행
                    ITrigger? trigger = TriggerBuilder.Create()
                        .WithIdentity("UpdateServiceTestHistorySummary", "serviceTest")
                        .WithSimpleSchedule(x => x.WithIntervalInSeconds(60).RepeatForever()) //60마다 동작
                        .Build();

                    await _scheduler.ScheduleJob(job, trigger);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"UpdateServiceTestHistorySummaryJob Error: {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
            }
        }

        /// <summary>
        /// UpdateOperationalReadinessTestHistorySummaryJob 동록
        /// 최초 1회 만 실행되어야 하므로 이곳에서 호출한다.
        /// </summary>
        /// <returns></returns>
        private async Task UpdateOperationalReadinessTestHistorySummaryJob(IScheduler _scheduler, IConfigurationSection connectionString)
        {
            // Same pattern under key UpdateOperationalReadinessTestHistorySummary in group
            // "perfTest", using systemdb and a 60-second repeat.
            try
            {
                IJobDetail? UpdateScenarioTestHistorySummary = await _scheduler.GetJobDetail(new JobKey("UpdateOperationalReadinessTestHistorySummary", "perfTest"));
                if (UpdateScenarioTestHistorySummary == null)
                {
                    IJobDetail? job = JobBuilder.Create<UpdateOperationalReadinessTestHistorySummaryJob>()
                        .WithIdentity("UpdateOperationalReadinessTestHistorySummary", "perfTest")
                        .StoreDurably() // Job이 trigger Otherwise 없이 Scheduler에 상주
                        .UsingJobData("connectionString", connectionString.GetValue<string>("systemdb"))
                        .Build();

                    ITrigger? trigger = TriggerBuilder.Create()
                        .WithIdentity("UpdateOperationalReadinessTestHistorySummary", "perfTest")
                        .WithSimpleSchedule(x => x.WithIntervalInSeconds(60).RepeatForever()) //60마다 동작
                        .Build();

                    await _scheduler.ScheduleJob(job, trigger);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"UpdateOperationalReadinessTestHistorySummaryJob Error: {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
            }
        }

        /// <summary>
        /// The shortest interval here, 10 seconds. Whether a run lasting longer than that overlaps
        /// the next one depends on the job class's concurrency attribute.
        /// </summary>
        private async Task UpdateAgentCpuUsageJob(IScheduler _scheduler, IConfigurationSection connectionString)
        {
            try
            {
                IJobDetail? UpdateAgentCpuUsage = await _scheduler.GetJobDetail(new JobKey("UpdateAgentCpuUsage", "perfTest"));
                if (UpdateAgentCpuUsage == null)
                {
                    IJobDetail? job = JobBuilder.Create<UpdateAgentCpuUsageJob>()
                        .WithIdentity("UpdateAgentCpuUsage", "perfTest")
                        .StoreDurably() // Job이 trigger Otherwise 없이 Scheduler에 상주
                        .UsingJobData("connectionString", connectionString.GetValue<string>("systemdb"))
                        .Build();

                    ITrigger? trigger = TriggerBuilder.Create()
                        .WithIdentity("UpdateAgentCpuUsage", "perfTest")
                        .WithSimpleSchedule(x => x.WithIntervalInSeconds(10).RepeatForever()) //10마다 동작
                        .Build();

                    await _scheduler.ScheduleJob(job, trigger);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"UpdateAgentCpuUsage Error: {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
            }
        }

        /// <summary>
        /// Same pattern, but the trigger has priority 1, below Quartz's default of 5. When several
        /// triggers are due at the same instant and threads are scarce, this one gets a thread
        /// after the others.
        /// </summary>
        public async Task SendAlertJob(IScheduler _scheduler, IConfigurationSection connectionString)
        {
            try
            {
                IJobDetail? sendAlertJob = await _scheduler.GetJobDetail(new JobKey("sendAlert", "monitor"));
                if (sendAlertJob == null)
                {
                    IJobDetail? job = JobBuilder.Create<SendAlertJob>()
                        .WithIdentity("sendAlert", "monitor")
                        .StoreDurably() // Job이 trigger Otherwise 없이 Scheduler에 상주
                        .UsingJobData("connectionString", connectionString.GetValue<string>("systemdb"))
                        .Build();

                    ITrigger? trigger = TriggerBuilder.Create()
                        .WithIdentity("sendAlert", "monitor")
                        .WithPriority(1)
                        .WithSimpleSchedule(x => x.WithIntervalInSeconds(60).RepeatForever()) //60초마다 동작
                        .Build();

                    await _scheduler.ScheduleJob(job, trigger);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"SendAlertJob Error : {ex.InnerException?.Message ?? $"{ex.Message}\r\n{ex.StackTrace}"}");
            }
        }

        /// <summary>
        /// Quartz 설정 객체 변경 함수
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        private static NameValueCollection ParseQuartzConfig(IConfiguration config)
        {
            // Copies only the direct children of the Quartz section into flat pairs, trimming each
            // key and value. For example "quartz.threadPool.threadCount": " 5 " becomes
            // threadCount "5". A child that is itself a section has a null Value, so Trim throws;
            // GetSchedulerAsync catches that. Dotted Quartz keys must therefore be single JSON
            // keys, not nested objects.
            NameValueCollection collection = new NameValueCollection();
            IConfigurationSection configSection = config.GetSection("Quartz");
            foreach (IConfigurationSection property in configSection.GetChildren())
            {
                collection[property.Key.Trim()] = property.Value.Trim();
            }

            return collection;
        }

        /// <summary>
        /// Windows only; other platforms return true at once. A connect to the Jaeger UI port 16686
        /// races a one-second delay. If the connect fails first, awaiting the winner rethrows and
        /// the catch returns false without launching. Only when the delay wins, with the connect
        /// still pending, does it start cmd.exe and type the jaeger.bat path into its standard
        /// input. Closing that input lets cmd exit once the command has run.
        /// </summary>
        private async Task<bool> RunJaegerAsync()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using (TcpClient tcpClient = new TcpClient())
                {
                    try
                    {
                        Task cancelTask = Task.Delay(1000);
                        Task connectTask = tcpClient.ConnectAsync("127.0.0.1", 16686);
                        await await Task.WhenAny(connectTask, cancelTask);
                        if (cancelTask.IsCompleted)
                        {
                            ProcessStartInfo psi = new ProcessStartInfo();
                            using (Process process_ = new Process())
                            {
                                // StartInfo is assigned before its properties are filled. This
                                // works because the process holds the same ProcessStartInfo
                                // instance and reads it only at Start.
                                process_.StartInfo = psi;
                                psi.FileName = "cmd.exe";
                                psi.CreateNoWindow = true;
                                psi.UseShellExecute = false;
                                psi.RedirectStandardInput = true;
                                psi.RedirectStandardOutput = true;
                                psi.WindowStyle = ProcessWindowStyle.Normal;
                                process_.EnableRaisingEvents = false;
                                process_.Start();

                                string exeFile = Path.Combine(_webHostEnvironment.WebRootPath, "template", "program", "jaeger-2.1.0-windows-amd64", "jaeger.bat");
                                process_.StandardInput.WriteLine(exeFile ?? "");
                                process_.StandardInput.Close();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #region "Selenimum"

        //Selenium Grid java -jar selenium-server-4.8.1.jar hub
        private async Task<bool> RunSeleniumHubAsync()
        {
            // Same one-second probe, against port 4444; on Windows the hub starts by typing "java
            // -jar <jar> hub" into cmd.exe, so java must be on PATH. Every other platform skips
            // the probe and runs the command through /usr/bin/bash with a trailing &, leaving the
            // hub in the background; failures there are logged.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using (TcpClient tcpClient = new TcpClient())
                {
                    try
                    {
                        Task cancelTask = Task.Delay(1000);
                        Task connectTask = tcpClient.ConnectAsync("127.0.0.1", 4444);
                        await await Task.WhenAny(connectTask, cancelTask);
                        if (cancelTask.IsCompleted)
                        {
                            ProcessStartInfo psi = new ProcessStartInfo();
                            using (Process process_ = new Process())
                            {
                                process_.StartInfo = psi;
                                psi.FileName = "cmd.exe";
                                psi.CreateNoWindow = true;
                                psi.UseShellExecute = false;
                                psi.RedirectStandardInput = true;
                                psi.WindowStyle = ProcessWindowStyle.Normal;
                                process_.EnableRaisingEvents = false;
                                process_.Start();
                                string jarFile = Path.Combine(_webHostEnvironment.WebRootPath, "template", "program", "selenium-server-4.8.1.jar");
                                process_.StandardInput.WriteLine($"java -jar {jarFile} hub");
                                process_.StandardInput.Close();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            else
            {
                try
                {
                    ProcessStartInfo psi = new ProcessStartInfo();
                    using (Process process_ = new Process())
                    {
                        process_.StartInfo = psi;
                        psi.FileName = @"/usr/bin/bash";
                        string jarFile = Path.Combine(_webHostEnvironment.WebRootPath, "template", "program", "selenium-server-4.8.1.jar");
                        psi.Arguments = $"-c \"java -jar {jarFile} hub &\"";
                        // No streams are redirected here, so bash and the hub write to the app's
                        // own console.
                        process_.Start();
                    }
                }
                catch (Exception e)
                {
                    _logger.Error($"RunSeleniumHubAsync Error : {e.InnerException?.Message ?? $"{e.Message}\r\n{e.StackTrace}"}");
                    return false;
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Extracts a bundled JMeter distribution when the apache-jmeter-5.6.3 folder is missing.
        /// On Windows TestManager.zip is unpacked to C:\ and errors are logged. On Linux jmeter.tgz
        /// is unpacked to /testmanager and errors propagate to the caller. Other platforms do
        /// nothing.
        /// </summary>
        public void CheckJmeter()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && !Directory.Exists(@"c:\testmanager\apache-jmeter-5.6.3"))
            {
                try
                {
                    string fileName = Path.Combine(_webHostEnvironment.WebRootPath, "JMIntegrationMgmt", "Lib", "TestManager.zip");
                    string botDirectory = @"C:\";
                    Util.UnzipDirectory(fileName, botDirectory);
                }
                catch (Exception e)
                {
                    _logger.Error($"CheckJmeter Error : {e.InnerException?.Message ?? $"{e.Message}\r\n{e.StackTrace}"}");
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) && !Directory.Exists("/testmanager/apache-jmeter-5.6.3"))
            {
                string fileName = Path.Combine(_webHostEnvironment.WebRootPath, "JMIntegrationMgmt", "Lib", "jmeter.tgz");
                string botDirectory = "/testmanager";
                Util.UnzipDirectory(fileName, botDirectory);
            }
        }

        /// <summary>
        /// Static twin of the instance probe above: it takes the web root as a parameter, so it
        /// needs no instance state, and it behaves the same on success, refusal and timeout.
        /// </summary>
        private static async Task<bool> RunJaegerAsync(string webRootPath)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using (TcpClient tcpClient = new TcpClient())
                {
                    try
                    {
                        Task cancelTask = Task.Delay(1000);
                        Task connectTask = tcpClient.ConnectAsync("127.0.0.1", 16686);
                        await await Task.WhenAny(connectTask, cancelTask);
                        if (cancelTask.IsCompleted)
                        {
                            ProcessStartInfo psi = new ProcessStartInfo();
                            using (Process process_ = new Process())
                            {
                                process_.StartInfo = psi;
                                psi.FileName = "cmd.exe";
                                psi.CreateNoWindow = true;
                                psi.UseShellExecute = false;
                                psi.RedirectStandardInput = true;
                                psi.RedirectStandardOutput = true;
                                psi.WindowStyle = ProcessWindowStyle.Normal;
                                process_.EnableRaisingEvents = false;
                                process_.Start();

                                string exeFile = Path.Combine(webRootPath, "template", "program", "jaeger-2.1.0-windows-amd64", "jaeger.bat");
                                process_.StandardInput.WriteLine(exeFile ?? "");
                                process_.StandardInput.Close();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
