// Stand-in of the iikoFront plug-in API (Resto.Front.Api): the types and members the plug-in calls; stubs/Front implements it.
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable { }

    public interface IReceiptPrinter { }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
    }

    public interface IOperationService
    {
        void AddErrorMessage(string message);
        void AddNotificationMessage(string message);
        IOrder GetOrderById(Guid orderId);
        IClient GetClientById(Guid clientId);
        IReadOnlyList<IClient> SearchClients(string text);
        IClient CreateClient(string name, string phone, string cardNumber, ICredentials credentials);
        void AddClientToOrder(ICredentials credentials, IOrder order, IClient client);
        void AddOrderExternalData(string key, string value, IOrder order, ICredentials credentials);
        IReadOnlyList<IProduct> GetActiveProducts();
        ICredentials GetCredentials();
        IUser GetUserByPin(string pin);
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder, IOperationService, IViewManager)> callback);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback);
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<(IOrder, Guid, IUser)> OrderStorned { get; }
        IHandlers<(string, IOrder, IOperationService, IViewManager)> OrderEditBarcodeScanned { get; }
    }

    // A handler answers true when it has taken the event, and the host then stops
    public interface IHandlers<T> { IDisposable Subscribe(Func<T, bool> handler); }
}

namespace Resto.Front.Api.UI
{
    // Choice and input dialogs answer -1 or null when cancelled
    public interface IViewManager
    {
        void ChangeProgressBarMessage(string message);
        int ShowChooserPopup(string title, IReadOnlyList<string> items);
        string ShowInputDialog(string title);
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        IReadOnlyList<Guid> CustomerIds { get; }
        IReadOnlyList<IOrderItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
    }

    public interface IDeliveryOrder : IOrder { }

    public interface IOrderItem { IProduct Product { get; } decimal Amount { get; } decimal Sum { get; } }

    public interface IProduct { string Number { get; } string Name { get; } decimal Price { get; } }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentStatus { New, Paid }

    public interface IPaymentItem { IPaymentType Type { get; } decimal Sum { get; } PaymentStatus Status { get; } }

    public interface IPaymentType { string Name { get; } }
}

namespace Resto.Front.Api.Data.Brd
{
    public interface IClient { Guid Id { get; } string Name { get; } IReadOnlyList<IPhone> Phones { get; } string CardNumber { get; } }

    public interface IPhone { string Value { get; } bool IsMain { get; } }
}

namespace Resto.Front.Api.Data.Common
{
    public record EntityChangedEventArgs<T>(T Entity);
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials { }

    public interface IUser { bool IsAdmin { get; } }
}

namespace Resto.Front.Api.Exceptions
{
    public class EntityNotFoundException(string message) : Exception(message) { }
}
