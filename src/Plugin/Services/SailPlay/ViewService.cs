/*
 * Runs the plug-in's SailPlay dialogs on the host's view manager: finding a guest and attaching
 * them to an order, writing off points, and editing the SailPlay configuration. Every prompt goes
 * through Choose or Input, so a cancel stops the flow at that step. The guest search ends in the
 * write-off dialog, which reads the guest back from the order, so the guest must be attached
 * first. The configurator edits a copy and saves it only from its last item.
 */
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using Serilog;
using System.Text.Json;

namespace Plugin.App.Services.SailPlay
{
    // The plug-in's dialogs on iikoFront's dialogs; a cancelled dialog ends in OperationCanceledException
    public sealed class ViewService(ISailPlayUserService sailPlayUserService, IOrderUserService orderUserService, ILoyaltySailPlayService loyaltyService,
        RemoteConfigurationService<SailPlayPluginConfig> configurationService, ICredentials credentials, ILogger logger) : IViewService
    {
        public void ShowActionChoiceDialog(IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            var byPhone = Choose(viewManager, "Найти гостя SailPlay", "По телефону", "По карте") == 0;
            var value = Input(viewManager, byPhone ? "Телефон" : "Номер карты");
            // The typed value goes to SailPlay unchecked, and which lookup runs depends only on
            // the first choice.
            var userData = byPhone ? sailPlayUserService.GetUserDataByPhone(value) : sailPlayUserService.GetUserData(value);
            orderUserService.AddUser(order, userData, operationService);
            // The tests see this as the order's CheckInByHand external data set to True, where a
            // barcode scan sets False.
            order.SetCheckInByHand(true, operationService, credentials, logger);
            ShowLoyaltyDialog(viewManager, operationService, order, new WindowOptions());
        }

        public void ShowLoyaltyDialog(IViewManager viewManager, IOperationService operationService, IOrder order, WindowOptions options)
        {
            var userData = sailPlayUserService.GetUserData(orderUserService.GetOrderClient(order));
            var pointsMax = loyaltyService.GetPointsMax(order);
            decimal points;
            // Asks again until the answer parses as a decimal, so 'abc' repeats the prompt; a
            // cancel still leaves the loop through Input's exception.
            while (!decimal.TryParse(Input(viewManager, $"Гость {userData.Phone ?? userData.Card}, баллов: {userData.Points}. Списать (не более {pointsMax}):"), out points)) { }
            // Out-of-range answers are clamped, not refused: with pointsMax 90, an answer of 1000
            // writes off 90 and -5 writes off 0.
            points = Math.Clamp(points, 0, pointsMax);
            loyaltyService.AddProvisionalPoints(points, order, false);
            operationService.AddNotificationMessage($"Списано баллов: {points}");
        }

        public void ShowSailPlayConfigurator(IViewManager viewManager)
        {
            // A JSON round trip gives a deep copy, so edits stay off the object Get returned until
            // Save, and a cancel discards them.
            var config = JsonSerializer.Deserialize<SailPlayPluginConfig>(JsonSerializer.Serialize(configurationService.Get()));
            while (true)
            {
                switch (Choose(viewManager, "Конфигурация SailPlay", $"Сервер: {config.FirstSailPlayAccount.Server}",
                    $"Тёмная тема: {config.DarkMode}", $"Скрыть кнопку «Лояльность»: {config.HideLoyaltyButton}", "Сохранить"))
                {
                    case 0:
                        config.FirstSailPlayAccount.Server = Input(viewManager, "Сервер SailPlay");
                        break;
                    case 1:
                        config.DarkMode = !config.DarkMode;
                        break;
                    case 2:
                        config.HideLoyaltyButton = !config.HideLoyaltyButton;
                        break;
                    // Only item 3, Save, leaves the loop without an exception.
                    default:
                        configurationService.Save(config);
                        return;
                }
            }
        }

        private static int Choose(IViewManager viewManager, string title, params string[] items)
        {
            var index = viewManager.ShowChooserPopup(title, items);
            // Any negative answer counts as cancelled, not only -1.
            return index < 0 ? throw new OperationCanceledException() : index;
        }

        private static string Input(IViewManager viewManager, string title) =>
            viewManager.ShowInputDialog(title) ?? throw new OperationCanceledException();
    }
}
