/*
 * Registers the plugin's buttons and reacts to presses on them. Two buttons in the plugins menu
 * open the SailPlay configurator and start a nomenclature upload, and both are guarded by an admin
 * permission check. A "Лояльность" button on the order edit screen opens either the loyalty dialog
 * or an action choice dialog, depending on whether the order already has a client. That button is
 * added or removed at runtime by following the remote configuration's HideLoyaltyButton flag. All
 * registrations are held in disposables that Dispose releases.
 */
using Autofac;
using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using Resto.Front.Api;
using Serilog;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Plugin.App.EventsHandlers
{
    /// <summary>
    /// Обработка нажатия на кнопки
    /// </summary>
    [Precreation]
    public sealed class PluginButtonHandler : IEventsHandler, IDisposable
    {
        private readonly IOperationService _operations;
        private readonly IViewService _viewService;
        private readonly IDialogService _dialogService;
        private readonly ISailPlayBasketService _basketService;
        private readonly ILogger _logger;
        private readonly ILifetimeScope _scope;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderUserService _orderUserService;
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configurationService;
        /// <summary>
        /// Null exactly when the loyalty button is not on the order edit screen; the config
        /// subscription and the constructor both rely on this to avoid adding it twice.
        /// </summary>
        private IDisposable _loyaltyBtnSubscription;
        /// <summary>
        /// Owns the configuration subscription and both plugin menu buttons.
        /// </summary>
        private readonly CompositeDisposable _subscription = new CompositeDisposable();

        public PluginButtonHandler(ILifetimeScope lifetimeScope)
        {
            _operations = lifetimeScope.Resolve<IOperationService>();
            _viewService = lifetimeScope.Resolve<IViewService>();
            _dialogService = lifetimeScope.Resolve<IDialogService>();
            _basketService = lifetimeScope.Resolve<ISailPlayBasketService>();
            _logger = lifetimeScope.Resolve<ILogger>();
            _sailPlayUserService = lifetimeScope.Resolve<ISailPlayUserService>();
            _orderUserService = lifetimeScope.Resolve<IOrderUserService>();
            _configurationService = lifetimeScope.Resolve<RemoteConfigurationService<SailPlayPluginConfig>>();
            _scope = lifetimeScope;
            // Null configurations are skipped and bursts are throttled to the last value within
            // one second before the button state is applied.
            _configurationService.Changed
                .WhereNotNull()
                .Throttle(1.Seconds())
                .Subscribe(conf =>
                {
                    // Hiding disposes the button registration and resets the field, so a later
                    // show adds the button again.
                    if (conf.HideLoyaltyButton)
                    {
                        _loyaltyBtnSubscription?.Dispose();
                        _loyaltyBtnSubscription = null;
                        return;
                    }

                    // Already shown: a repeated show setting must not add a second button.
                    if (_loyaltyBtnSubscription != null)
                        return;

                    _loyaltyBtnSubscription =
                        _operations.AddButtonToOrderEditScreen("Лояльность", OnLoyaltyButton);
                }).DisposeWith(_subscription);

            _operations.AddButtonToPluginsMenu("Конфигурация SailPlay", OpenSailPlayConfigurator).DisposeWith(_subscription);
            _operations.AddButtonToPluginsMenu("Отправка номенклатуры SailPlay", SendSailPlayNomenclature)
                .DisposeWith(_subscription);

            // The initial button state comes from the current configuration, because the throttled
            // Changed stream only acts on later changes.
            if (!_configurationService.Get().HideLoyaltyButton)
            {
                _loyaltyBtnSubscription =
                    _operations.AddButtonToOrderEditScreen("Лояльность", OnLoyaltyButton);
            }
        }

        public ILoyaltySailPlayService LoyaltyService => _scope.Resolve<ILoyaltySailPlayService>();

        private void OnLoyaltyButton((Resto.Front.Api.Data.Orders.IOrder Order, IOperationService OperationService, Resto.Front.Api.UI.IViewManager ViewManager) arg)
        {
            try
            {
                // Delivery orders get no loyalty dialog.
                if (arg.Order is Resto.Front.Api.Data.Orders.IDeliveryOrder)
                    return;

                var client = _orderUserService.GetOrderClient(arg.Order);

                // An order with a client opens the loyalty dialog in quick check-in mode; without
                // a client the user first picks an action.
                if (client != null)
                {
                    _viewService.ShowLoyaltyDialog(arg.ViewManager, arg.OperationService, arg.Order, new WindowOptions
                    {
                        OpenKind = OpenKind.QuickCheckin
                    });
                }
                else
                {
                    _viewService.ShowActionChoiceDialog(arg.ViewManager, arg.OperationService, arg.Order);
                }
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }


        private void OpenSailPlayConfigurator((Resto.Front.Api.UI.IViewManager, Resto.Front.Api.IReceiptPrinter) arg)
        {
            try
            {
                // The permission check runs against the view manager of the press, and the
                // configurator opens only when it passes.
                if (arg.Item1.CheckAdminPermission())
                    _viewService.ShowSailPlayConfigurator(arg.Item1);
                else
                    _dialogService.ShowNotification("Ошибка", "Для конфигурации плагина необходимо использовать пин код пользователя с правами администратора.", "Назад");
            }
            catch (Exception e)
            {

                _logger.Error(e, e.Message);
            }
        }

        private void SendSailPlayNomenclature((Resto.Front.Api.UI.IViewManager, Resto.Front.Api.IReceiptPrinter) arg)
        {
            try
            {
                if (arg.Item1.CheckAdminPermission())
                {
                    // The upload runs on a thread-pool task so the button handler returns at once;
                    // the user sees start and finish as notification messages.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            _operations.AddNotificationMessage("Запущена синхронизация номенклатуры.");
                            _basketService.SendNomenclature();
                            _operations.AddNotificationMessage("Завершена синхронизация номенклатуры.");
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e, e.Message);
                        }
                    });
                }
                else
                    _dialogService.ShowNotification("Ошибка", "Для отправки номенклатуры необходимо использовать пин код пользователя с правами администратора.", "Назад");
            }
            catch (Exception e)
            {

                _logger.Error(e, e.Message);
            }
        }
        public void Dispose()
        {
            // Menu buttons and the config subscription are released first, then the loyalty button
            // if it is currently shown.
            _subscription.Dispose();
            _loyaltyBtnSubscription?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
