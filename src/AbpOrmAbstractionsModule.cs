/*
 * Registers the ORM connection options and services, then does the start-up database work before
 * the application initializes. ConfigureServices binds DbConnectionOption from the configuration
 * section named by ClarityAbpORMCoreConsts.DbConnectionOptionKey. It also registers the tenant
 * configuration wrapper and the unit-of-work context provider as singletons.
 * OnPreApplicationInitializationAsync reads those bound options and logs them. Depending on two
 * flags, it then creates the databases of every registered IDatabaseContext and runs the data
 * seeder.
 */
using Clarity.Abp.ORMCore.Data;
using Clarity.Abp.SqlSugarCore.Uow;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Text;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.Domain;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;

namespace Clarity.Abp.ORMCore
{
    [DependsOn(
        typeof(AbpDddDomainModule)
       )]
    public class AbpOrmAbstractionsModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            Configure<AbpDbContextOptions>(options =>
            {
            });

            // If the configuration has no such section, nothing is bound and the option type keeps
            // its own defaults.
            context.Services.Configure<DbConnectionOption>(context.Services.GetConfiguration().GetSection(ClarityAbpORMCoreConsts.DbConnectionOptionKey));

            context.Services.AddSingleton<TenantConfigurationWrapper>();
            context.Services.AddSingleton<IDatabaseContextProvider, UnitOfWorkDatabaseContextProvider>();
        }
        public override async Task OnPreApplicationInitializationAsync(ApplicationInitializationContext context)
        {
            var serviceProvider = context.ServiceProvider;
            var options = serviceProvider.GetRequiredService<IOptions<DbConnectionOption>>().Value;
            var logger = serviceProvider.GetRequiredService<ILogger<AbpOrmAbstractionsModule>>();

            LogConfiguration(logger, options);

            // Databases are created one after another, each awaited, and before seeding. When both
            // flags are on, the seeder therefore runs after CreateDatabaseAsync has finished for
            // every context.
            if (options.EnabledCodeFirst)
            {
                var dbs = serviceProvider.GetServices<IDatabaseContext>();
                if (dbs != null)
                {
                    foreach (var db in dbs)
                    {
                        await db.CreateDatabaseAsync();
                    }
                }
            }

            if (options.EnabledDbSeed)
            {
                var dataSeeder = serviceProvider.GetRequiredService<IDataSeeder>();
                await dataSeeder.SeedAsync();
            }
        }

        /// <summary>
        /// Writes the three flags as one information entry. The connection string appears only as
        /// asterisks and its value is never written.
        /// </summary>
        private void LogConfiguration(ILogger logger, DbConnectionOption options)
        {
            var configurationLog = new StringBuilder()
               .AppendLine()
               .AppendLine("==========数据库配置:==========")
               .AppendLine("数据库连接字符串：******")
               .AppendLine($"是否开启种子数据：{options.EnabledDbSeed}")
               .AppendLine($"是否开启CodeFirst：{options.EnabledCodeFirst}")
               .AppendLine($"是否开启Saas多租户：{options.EnabledSaasMultiTenancy}")
               .AppendLine("===============================")
               .ToString();

            logger.LogInformation(configurationLog);
        }
    }
}
