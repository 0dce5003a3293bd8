// Stand-in of the maker's plug-in SDK (Plugin.Sdk): the members the plug-in calls, doing their work.
using LazyCache;
using Plugin.Sdk.Models;
using Serilog;
using System.Reactive.Subjects;
using System.Text.Json;
using TerminalService.Sdk.Interfaces;

namespace Plugin.Sdk.Attributes
{
    // The plug-in creates the handlers marked so at its start
    public sealed class PrecreationAttribute : Attribute { }
}

namespace Plugin.Sdk.Interfaces
{
    public interface IEventsHandler { }
}

namespace Plugin.Sdk.Extensions
{
    public static class SdkExtensions
    {
        // The Sentry sink leaves out the events marked so
        public static ILogger WithoutSentry(this ILogger logger) => logger.ForContext("WithoutSentry", true);

        public static TimeSpan Seconds(this int value) => TimeSpan.FromSeconds(value);
    }
}

namespace Plugin.Sdk.Models
{
    public class GeneralTerminalInfo { public string ConfigsDirectory { get; set; } }
}

namespace Plugin.Sdk.Services
{
    // The terminal service keeps the configuration: the terminal's file, else the base file, else the default
    public abstract class RemoteConfigurationService<T>(ITerminalService terminalService, GeneralTerminalInfo terminalInfo, IAppCache appCache, ILogger logger)
    {
        private readonly Subject<T> _changed = new();

        protected abstract string BaseConfigFileName { get; }
        protected abstract string ConfigFileName { get; }
        protected abstract T GetDefaultConfig();

        public IObservable<T> Changed => _changed;

        public T Get() => appCache.GetOrAdd(ConfigFileName, Load);

        public virtual T Load()
        {
            var json = terminalService.GetConfigFile(ConfigFileName) ?? terminalService.GetConfigFile(BaseConfigFileName);
            return json == null ? GetDefaultConfig() : JsonSerializer.Deserialize<T>(json);
        }

        public void Save(T config)
        {
            terminalService.SaveConfigFile(ConfigFileName, JsonSerializer.Serialize(config));
            appCache.Add(ConfigFileName, config);
            logger.Information("Конфигурация сохранена в {File}", ConfigFileName);
            _changed.OnNext(config);
        }
    }
}
