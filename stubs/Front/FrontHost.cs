// Stand-in of iikoFront, the host program: its plug-in API in memory (orders, clients, products, users, buttons, messages,
// dialogs at the console); it starts the plug-in through its IFrontPlugin class.
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System.Collections.Concurrent;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reflection;

namespace Front
{
    public record Phone(string Value, bool IsMain) : IPhone;
    public record Client(Guid Id, string Name, IReadOnlyList<IPhone> Phones, string CardNumber) : IClient;
    public record Product(string Number, string Name, decimal Price) : IProduct;
    public record OrderItem(IProduct Product, decimal Amount) : IOrderItem { public decimal Sum => Product.Price * Amount; }
    public record User(string Pin, bool IsAdmin) : IUser, ICredentials;

    public class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public IReadOnlyList<Guid> CustomerIds { get; set; } = [];
        public IReadOnlyList<IOrderItem> Items { get; set; } = [];
        /// <summary>
        /// Payments is always empty in this stub, which offers no way to add a payment, unlike the
        /// host, whose orders carry their payment items.
        /// </summary>
        public IReadOnlyList<IPaymentItem> Payments { get; } = [];
        public Dictionary<string, string> ExternalData { get; } = [];
    }

    public class DeliveryOrder : Order, IDeliveryOrder { }

    public class FrontHost : IOperationService, INotificationService, IViewManager, IHandlers<(string, IOrder, IOperationService, IViewManager)>
    {
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new();
        private readonly Subject<(IOrder, Guid, IUser)> _orderStorned = new();
        private readonly List<Func<(string, IOrder, IOperationService, IViewManager), bool>> _barcodeHandlers = [];
        private readonly List<Order> _orders = [];

        public List<Client> Clients { get; } = [];
        public ConcurrentQueue<string> Messages { get; } = new();
        public List<(string Caption, Action<Order> Press)> Buttons { get; } = [];
        public List<Product> Products { get; } = [new("1", "Капучино", 180), new("2", "Чизкейк", 320), new("3", "Суп дня", 250)];
        public List<User> Users { get; } = [new("1111", true), new("2222", false)];

        public IFrontPlugin Start()
        {
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            var type = Assembly.Load("Plugin.App").GetTypes().Single(typeof(IFrontPlugin).IsAssignableFrom);
            return (IFrontPlugin)Activator.CreateInstance(type);
        }

        public Order NewOrder(bool delivery)
        {
            _orders.Add(delivery ? new DeliveryOrder() : new Order());
            return _orders[^1];
        }

        public void AddItem(Order order, Product product, decimal amount) => Change(order, () => order.Items = [.. order.Items, new OrderItem(product, amount)]);

        private void Change(IOrder order, Action change)
        {
            change();
            _orderChanged.OnNext(new(order));
        }

        public bool ScanBarcode(Order order, string barcode) => _barcodeHandlers.ToList().Any(x => x((barcode, order, this, this)));

        public void PressButton(string caption, Order order)
        {
            lock (Buttons) Buttons.Find(x => x.Caption == caption).Press(order);
        }

        public void Storno(Order order) => _orderStorned.OnNext((order, Guid.NewGuid(), Users[1]));

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;
        public IObservable<(IOrder, Guid, IUser)> OrderStorned => _orderStorned;
        public IHandlers<(string, IOrder, IOperationService, IViewManager)> OrderEditBarcodeScanned => this;

        public IDisposable Subscribe(Func<(string, IOrder, IOperationService, IViewManager), bool> handler)
        {
            _barcodeHandlers.Add(handler);
            return Disposable.Create(() => _barcodeHandlers.Remove(handler));
        }

        public void AddNotificationMessage(string message)
        {
            Messages.Enqueue(message);
            Console.WriteLine(message);
        }

        public void AddErrorMessage(string message) => AddNotificationMessage($"Ошибка: {message}");
        public void ChangeProgressBarMessage(string message) => AddNotificationMessage($"... {message}");
        public IOrder GetOrderById(Guid orderId) => _orders.FirstOrDefault(x => x.Id == orderId);
        public IClient GetClientById(Guid clientId) => Clients.FirstOrDefault(x => x.Id == clientId) ?? throw new EntityNotFoundException($"{clientId}");
        public IReadOnlyList<IClient> SearchClients(string text) => Clients.Where(x => x.CardNumber == text || x.Phones.Any(p => p.Value == text)).ToList();
        public IReadOnlyList<IProduct> GetActiveProducts() => Products;
        public ICredentials GetCredentials() => Users[1];
        public IUser GetUserByPin(string pin) => Users.FirstOrDefault(x => x.Pin == pin);

        /// <summary>
        /// The credentials are ignored here and in the other calls that take them, while the host
        /// carries out the operation under the user they identify.
        /// </summary>
        public IClient CreateClient(string name, string phone, string cardNumber, ICredentials credentials)
        {
            Clients.Add(new(Guid.NewGuid(), name, phone == null ? [] : [new Phone(phone, true)], cardNumber));
            return Clients[^1];
        }

        public void AddClientToOrder(ICredentials credentials, IOrder order, IClient client) => Change(order, () => ((Order)order).CustomerIds = [client.Id]);

        public void AddOrderExternalData(string key, string value, IOrder order, ICredentials credentials) =>
            Change(order, () => ((Order)order).ExternalData[key] = value);

        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder, IOperationService, IViewManager)> callback) =>
            AddButton((caption, order => callback((order, this, this))));

        /// <summary>
        /// The callback gets null for its receipt printer in this stub, unlike the host, which
        /// passes a printer.
        /// </summary>
        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback) =>
            AddButton((caption, _ => callback((this, null))));

        private IDisposable AddButton((string, Action<Order>) button)
        {
            lock (Buttons) Buttons.Add(button);
            return Disposable.Create(() => { lock (Buttons) Buttons.Remove(button); });
        }

        public int ShowChooserPopup(string title, IReadOnlyList<string> items)
        {
            var answer = ShowInputDialog($"{title}: {string.Join("; ", items.Select((x, i) => $"{i + 1}) {x}"))}");
            return int.TryParse(answer, out var number) && number >= 1 && number <= items.Count ? number - 1 : -1;
        }

        public string ShowInputDialog(string title)
        {
            AddNotificationMessage($"{title} >");
            var answer = Console.ReadLine()?.Trim();
            return string.IsNullOrEmpty(answer) ? null : answer;
        }
    }
}
