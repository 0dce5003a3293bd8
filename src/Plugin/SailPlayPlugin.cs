/*
 * Builds the Autofac container when the plug-in is constructed. The container wires together
 * iikoFront's operation and notification services, a memory cache, the terminal client, the remote
 * configuration and the SailPlay services. Event handlers are created as soon as the container is
 * built. The container owns every registered singleton until it is disposed.
 */
using Autofac;
using Clients.SailPlay;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Models.Configs;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using Resto.Front.Api;
using Serilog;
using TerminalService.Sdk;
using TerminalService.Sdk.Interfaces;

namespace Plugin.App
{
    // iikoFront creates the plug-in at its start; Dispose removes its buttons and subscriptions with the container
    public sealed class SailPlayPlugin : IFrontPlugin
    {
        private readonly IContainer _container;

        public SailPlayPlugin()
        {
            // Configs and the terminal folder live under this directory. The environment variable
            // overrides the default SailPlay folder beside the application.
            var directory = Environment.GetEnvironmentVariable("SAILPLAY_PLUGIN_DIR") ?? Path.Combine(AppContext.BaseDirectory, "SailPlay");
            ILogger logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
            var assembly = typeof(SailPlayPlugin).Assembly;

            var builder = new ContainerBuilder();
            builder.RegisterInstance(PluginContext.Operations);
            builder.RegisterInstance(PluginContext.Notifications);
            // Credentials are fetched once here and shared by every service that resolves
            // ICredentials.
            builder.RegisterInstance(PluginContext.Operations.GetCredentials());
            builder.RegisterInstance(logger);
            builder.RegisterInstance<IAppCache>(new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions()))));
            builder.RegisterInstance<ITerminalService>(new TerminalServiceClient(Path.Combine(directory, "terminal")));
            builder.RegisterInstance(new GeneralTerminalInfo { ConfigsDirectory = directory });
            builder.RegisterType<SailPlayPluginConfigurationService>().As<RemoteConfigurationService<SailPlayPluginConfig>>().SingleInstance();
            builder.RegisterType<SimpleResourceService>().SingleInstance().AutoActivate();
            builder.RegisterType<DialogService>().As<IDialogService>();
            // This registration is per dependency, so each call to a Func<SailPlayClient> builds a
            // new client. That client uses the server from the configuration as it stands at that
            // moment.
            builder.Register(c => new SailPlayClient(c.Resolve<RemoteConfigurationService<SailPlayPluginConfig>>().Get().FirstSailPlayAccount.Server));
            // Every class in the SailPlay services namespace becomes a singleton under each
            // interface it implements.
            builder.RegisterAssemblyTypes(assembly).Where(t => t.Namespace == typeof(SailPlayUserService).Namespace)
                .AsImplementedInterfaces().SingleInstance();
            // Classes marked with PrecreationAttribute are instantiated as soon as the container
            // is built, not on first use.
            builder.RegisterAssemblyTypes(assembly).Where(t => t.IsDefined(typeof(PrecreationAttribute), false))
                .As<IEventsHandler>().SingleInstance().AutoActivate();
            _container = builder.Build();
        }

        public void Dispose() => _container.Dispose();
    }
}
