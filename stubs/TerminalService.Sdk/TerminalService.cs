// Stand-in of the maker's terminal-service client (TerminalService.Sdk) over a plain in-process stand-in of the service:
// it delivers tasks to their subscribers, records the completions and keeps the remote configuration files in a folder.
using System.Text.Encodings.Web;
using System.Text.Json;
using TerminalService.Sdk.Enums;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Models.Terminals;

namespace TerminalService.Sdk.Enums
{
    public enum TerminalTaskStatus { Finished, Error }
}

namespace TerminalService.Sdk.Models.Terminals
{
    public record TerminalTask<T>(Guid Id, string Method, T Payload);
}

namespace TerminalService.Sdk.Interfaces
{
    public interface ITerminalService
    {
        void SubscribeTaskCreated<T>(string method, Action<TerminalTask<T>> handler);
        Task TaskCompleteAsync(Guid taskId, TerminalTaskStatus status, object result);
        string GetConfigFile(string fileName);
        void SaveConfigFile(string fileName, string content);
    }
}

namespace TerminalService.Sdk
{
    public sealed class TerminalServiceClient : ITerminalService
    {
        private static readonly JsonSerializerOptions Json = new(JsonSerializerOptions.Web) { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly Dictionary<string, Action<Guid, string>> _subscribers = [];
        private readonly string _folder;

        public TerminalServiceClient(string folder)
        {
            _folder = Directory.CreateDirectory(folder).FullName;
            Current = this;
        }

        // The client the plug-in started last: the host stand-in delivers tasks through it
        public static TerminalServiceClient Current { get; private set; }

        public List<(Guid Id, TerminalTaskStatus Status, string Result)> Completions { get; } = [];

        public void SubscribeTaskCreated<T>(string method, Action<TerminalTask<T>> handler) =>
            _subscribers[method] = (id, payload) => handler(new(id, method, JsonSerializer.Deserialize<T>(payload, Json)));

        public Guid Deliver(string method, string payload)
        {
            var id = Guid.NewGuid();
            _subscribers[method](id, payload);
            return id;
        }

        public Task TaskCompleteAsync(Guid taskId, TerminalTaskStatus status, object result)
        {
            Completions.Add((taskId, status, JsonSerializer.Serialize(result, Json)));
            return Task.CompletedTask;
        }

        public string GetConfigFile(string fileName) => File.Exists(Path.Combine(_folder, fileName)) ? File.ReadAllText(Path.Combine(_folder, fileName)) : null;

        public void SaveConfigFile(string fileName, string content) => File.WriteAllText(Path.Combine(_folder, fileName), content);
    }
}
