/*
 * Declares the contracts the SailPlay services implement: guest lookup and creation, linking
 * guests to iikoFront orders, loyalty calculation and purchases, product upload, barcode
 * validation and dialogs. Implementations are registered under these interfaces, so services
 * depend on one another only through them.
 */
using Clients.SailPlay.Models;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    public interface ISailPlayUserService
    {
        UserData GetUserDataByPhone(string phone);
        UserData GetUserData(string cardNumber);
        /// <summary>
        /// The implementation tries the client's main phone first, then the card number, and
        /// returns null when the client has neither.
        /// </summary>
        UserData GetUserData(IClient client);
        UserData CreateGuest(string phone, string cardNumber);
        /// <summary>
        /// True only when the order's guest ends up with an Ok status; a guest that SailPlay did
        /// not find is created first.
        /// </summary>
        bool EnsureGuestCreated(IOrder order);
    }

    public interface IOrderUserService
    {
        void AddUser(IOrder order, UserData userData, IOperationService operationService);
        IClient GetOrderClient(IOrder order);
    }

    public interface ILoyaltySailPlayService
    {
        CalcData GetCalc(IOrder order);
        decimal GetPointsMax(IOrder order);
        void AddProvisionalPoints(decimal points, IOrder order, bool confirm);
        void DeleteOrder(IOrder order);
    }

    public interface ISailPlayBasketService
    {
        void SendNomenclature();
    }

    public interface IValidateService
    {
        bool QuickCheckin(string barcode);
    }

    public interface ISafeExternalDataService
    {
    }

    public interface IViewService
    {
        void ShowActionChoiceDialog(IViewManager viewManager, IOperationService operationService, IOrder order);
        void ShowLoyaltyDialog(IViewManager viewManager, IOperationService operationService, IOrder order, WindowOptions options);
        void ShowSailPlayConfigurator(IViewManager viewManager);
    }
}
