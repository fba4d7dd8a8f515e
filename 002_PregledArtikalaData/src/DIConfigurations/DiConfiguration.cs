/*
 * Registers the data layer in the dependency injection container: connection factories, connection
 * checks, initializers, repositories for both databases, sync services and settings services. Each
 * interface is mapped to one implementation with a lifetime. Singletons are built once and shared.
 * Transients are built anew on every resolution. The method returns the same collection so it can
 * be chained during startup.
 */
using Microsoft.Extensions.DependencyInjection;
using PregledArtikala.Application.ConnectionsCheck.POSSystemConnectionCheck;
using PregledArtikala.Application.CreateDbConnections.MainAppDbConnection;
using PregledArtikala.Application.CreateDbConnections.posSystemDbConnection;
using PregledArtikala.Application.Interfaces;
using PregledArtikala.Application.Interfaces.ConnectionsCheck.MainDbConnectionCheck;
using PregledArtikala.Application.Interfaces.DataSyncService;
using PregledArtikala.Application.Interfaces.Initialization;
using PregledArtikala.Application.Interfaces.SettingsService;
using PregledArtikala.Application.Repositories.MainDb;
using PregledArtikala.Application.Repositories.MainDb.MainWorkflow;
using PregledArtikala.Application.Repositories.PosSystemDb;
using PregledArtikala.Application.Repositories.Settings;
using PregledArtikala.Data.Connections.CheckDbConnections.MainDbConnectionCheck;
using PregledArtikala.Data.Connections.CheckDbConnections.POSSystemConnectionCheck;
using PregledArtikala.Data.Connections.CreateDbConnections.MainAppDb;
using PregledArtikala.Data.Connections.CreateDbConnections.posSystem;
using PregledArtikala.Data.Repositories.MainDb;
using PregledArtikala.Data.Repositories.MainDb.MainWorkflow;
using PregledArtikala.Data.Repositories.posSystemRepositories;
using PregledArtikala.Data.Repositories.Settings;
using PregledArtikala.Data.Services.DataSyncService;
using PregledArtikala.Data.Services.Initialization;
using PregledArtikala.Data.Services.SettingsService;

namespace PregledArtikala.Data.DIConfigurations
{
    public static class DiConfiguration
    {
        /// <summary>
        /// An extension method on IServiceCollection, so it is called as `services.AddDataAccess()`
        /// during startup.
        /// </summary>
        public static IServiceCollection AddDataAccess(this IServiceCollection services)
        {
            /// <summary>
            /// Dependency Injection Configuration
            /// 
            /// Each repository is registered as Transient because they maintain no state
            /// and create/close connections per operation, so a new instance per injection is safe and avoids shared state issues.
            /// 
            /// </summary>

            #region Create Db Connections

            services.AddSingleton<IPosSystemConnectionFactory, PosSystemConnectionFactory>();
            // The factories keep only the settings reference, and each Create call makes a new
            // SqlConnection. Sharing one factory therefore never shares a connection.
            services.AddSingleton<IMainAppDbConnectionFactory, MainAppDbConnectionFactory>();

            #endregion


            #region Check Db Connections

            // As transients, the checks read the timeout setting again each time they are
            // resolved, because it is captured in their constructors.
            services.AddTransient<IPosSystemConnectionCheck, PosSystemConnectionCheck>();
            services.AddTransient<IMainDbConnectionCheck, MainDbConnectionCheck>();

            #endregion



            #region Initialization Services

            // Singletons are created on first resolution and live for the rest of the container's
            // lifetime. Any transient they take in their constructor is the one instance they
            // keep.
            services.AddSingleton<IMainDbInitializer, MainDbInitializer>();
            services.AddSingleton<IPosSystemMigrationService, PosSystemMigrationService>();

            #endregion

            #region Main DB Services

            // Main database repositories are transient, so each consumer gets its own instance.
            services.AddTransient<ILocalOrderRepository, LocalOrderRepository>();
            services.AddTransient<ILocalArticlesRepository, LocalArticlesRepository>();
            services.AddTransient<ILocalOrderDetailsRepository, LocalOrderDetailsRepository>();
            services.AddTransient<ILocalWaitersRepository, LocalWaitersRepository>();

            #endregion

            #region POSSystem DB Services

            // POS database repositories are registered separately from the main ones and resolve
            // their connections through the POS factory interface.
            services.AddTransient<IPOSSystemOrderRepository, POSSystemOrderRepository>();
            services.AddTransient<IPosSystemArticlesRepository, POSSystemArticlesRepository>();
            services.AddTransient<IPOSSystemOrderDetailsRepository, POSSystemOrderDetailsRepository>();
            services.AddTransient<IPosSystemWaitersRepository, POSSystemWaitersRepository>();
            services.AddTransient<IPosSystemOpenTablesRepository, PosSystemOpenTablesRepository>();
            services.AddTransient<IPosSystemOpenTablesDetailsRepository, PosSystemOpenTablesDetailsRepository>();
            services.AddTransient<IPosSystemCompanySettingsRepository, PosSystemCompanySettingsRepository>();

            #endregion

            #region Data Sync Services

            // The sync services are singletons, so any state they hold is shared by every consumer
            // for the whole run.
            services.AddSingleton<IDataSyncService, DataSyncService>();
            services.AddSingleton<IOpenTableSyncService, OpenTableSyncService>();
        
        
            #endregion

            #region Save Local State From - User Configuration

            // These settings services are also singletons and are shared application-wide.
            services.AddSingleton<IGeneralSettingsLocalSaveService, GeneralSettingsLocalSaveService>();
            services.AddSingleton<IPosSystemConfigReader, PosSystemConfigReader>();


            #endregion
            #region Local Queries Repository

            // More transient repositories for queries against the main database.
            services.AddTransient<ILocalQueriesRepository, LocalQueriesRepository>();
            services.AddTransient<ILocalUsersRepository, LocalUsersRepository>();
            services.AddTransient<ILocalOrdersTrackingRepository, LocalOrdersTrackingRepository>();
            services.AddTransient<ILocalOpenTablesTrackingRepository, LocalOpenTablesTrackingRepository>();
            services.AddTransient<ILocalArticlesQueriesRepository, LocalArticlesQueriesRepository>();
            services.AddTransient<ILocalTotalRepository, LocalTotalRepository>();
            services.AddTransient<ILocalSettingsRepository, LocalSettingsRepository>();





            #endregion

            #region REPOSITORIES CONFIGURATIONS

            services.AddTransient<IAppSettingsRepository, AppSettingsRepository>();

            #endregion

            // Returning the same collection lets this call be chained with other registrations.
            return services;

        }

    }
}
