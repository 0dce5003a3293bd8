using LazyCache;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Models;
using Serilog;
using System.Text.Json;

namespace Plugin.App.Services.SailPlay
{
    // The configuration as the plug-in kept it before the remote files: a local file in the plug-in's folder
    public sealed class OldSailPlayPluginConfigurationService(GeneralTerminalInfo terminalInfo, IAppCache appCache, ILogger logger)
    {
        private readonly string _path = Path.Combine(terminalInfo.ConfigsDirectory, "SailPlayPluginConfig.json");

        public SailPlayPluginConfig Get() => appCache.GetOrAdd(_path, () =>
        {
            if (File.Exists(_path))
                return JsonSerializer.Deserialize<SailPlayPluginConfig>(File.ReadAllText(_path));
            logger.Information("Файл {Path} не найден, используется конфигурация по умолчанию", _path);
            return new SailPlayPluginConfig();
        });
    }
}
