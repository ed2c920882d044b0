/*
 * Builds and runs a generic host that logs everything from Trace upward through NLog. It runs the
 * certification worker in the background and registers the database connection and the services
 * that share it.
 */
using FabApprovalWorkerService.Services;
using FabApprovalWorkerService.Workers;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using System.Data;
using System.Data.SqlClient;

var host = Host.CreateDefaultBuilder(args)
    .ConfigureLogging(logging =>
    {
        logging.ClearProviders();
        logging.SetMinimumLevel(LogLevel.Trace);
        logging.AddNLog();
    })
    .ConfigureServices((hostContext, services) =>
    {
        services.AddHostedService<UserCertificationUpdateWorker>();
        // Transient registration creates a new SqlConnection from the "Default" connection string
        // each time one is resolved, so every DalService gets its own connection.
        services.AddTransient<IDbConnection>(db => new SqlConnection(hostContext.Configuration.GetConnectionString("Default")));
        services.AddScoped<IDalService, DalService>();
        services.AddScoped<IUserService, UserService>();
        services.AddScoped<ITrainingRecordService, TrainingRecordService>();
    })
    .Build();

host.Run();
