/*
 * Handles barcodes scanned on the order edit screen by attaching the matching loyalty guest to the
 * order. The constructor resolves its services from the lifetime scope and subscribes
 * OnBarcodeScanned to the OrderEditBarcodeScanned stream. Each scan is first offered to the quick
 * check-in validation, then read as a phone number or a card number, looked up in SailPlay, and
 * created as a guest when SailPlay reports the user as not found. The found or created user is
 * added to the order and manual check-in is switched off. Dispose releases the subscription.
 */
using Autofac;
using Clients.SailPlay.Enums;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf.Validators;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Serilog;
using System;
using System.Reactive.Disposables;

namespace Plugin.App.EventsHandlers
{
    /// <summary>
    /// Обработка сканирования штрихкода в меню заказа
    /// </summary>
    [Precreation]
    public sealed class BarcodeScanHandler : IEventsHandler, IDisposable
    {
        /// <summary>
        /// Holds the single scan subscription made in the constructor; Dispose releases it, so it
        /// must stay assigned for the life of the handler.
        /// </summary>
        private readonly IDisposable _subscription;
        private readonly INotificationService _notificationService;
        private readonly IOperationService _operationService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderUserService _orderUserService;
        private readonly IValidateService _validateService;
        private readonly ICredentials _credentials;
        private readonly ILogger _logger;
        private readonly ILifetimeScope _scope;


        /// <summary>
        /// Services are resolved eagerly here, so a missing registration fails construction rather
        /// than the first scan.
        /// </summary>
        public BarcodeScanHandler(ILifetimeScope lifetimeScope)
        {
            _notificationService = lifetimeScope.Resolve<INotificationService>();
            _operationService = lifetimeScope.Resolve<IOperationService>();
            _sailPlayUserService = lifetimeScope.Resolve<ISailPlayUserService>();
            _orderUserService = lifetimeScope.Resolve<IOrderUserService>();
            _validateService = lifetimeScope.Resolve<IValidateService>();
            _credentials = lifetimeScope.Resolve<ICredentials>();
            _logger = lifetimeScope.Resolve<ILogger>();
            _scope = lifetimeScope;

            _subscription =
                _notificationService.OrderEditBarcodeScanned.Subscribe(OnBarcodeScanned);
        }

        /// <summary>
        /// Resolved from the scope on every access, so each read can return whatever instance the
        /// container's registration yields at that moment.
        /// </summary>
        public ILoyaltySailPlayService LoyaltyService => _scope.Resolve<ILoyaltySailPlayService>();


        /// <summary>
        /// The boolean goes back to the notification stream: true only after a user has been added
        /// to the order; false on quick check-in, an unrecognized value, a failed guest creation or
        /// any exception.
        /// </summary>
        private bool OnBarcodeScanned((string Barcode, Resto.Front.Api.Data.Orders.IOrder Order,
            IOperationService OperationService, Resto.Front.Api.UI.IViewManager ViewManager) arg)
        {
            try
            {
                // When the quick check-in check accepts the barcode, the scan is not processed
                // further here and false is returned.
                if (_validateService.QuickCheckin(arg.Barcode))
                    return false;

                Clients.SailPlay.Models.UserData userData;

                string phone = null;
                string cardNumber = null;

                // The phone check runs first, so a value that passes both validators is treated as
                // a phone; exactly one of phone or cardNumber is set afterwards.
                if (new PhoneValidator().Validate(arg.Barcode).IsValid)
                {
                    arg.ViewManager.ChangeProgressBarMessage("Получение информации о пользователе через номер телефона.");
                    userData = _sailPlayUserService.GetUserDataByPhone(arg.Barcode);
                    phone = arg.Barcode;
                }
                else if (new CardNumberValidator().Validate(arg.Barcode).IsValid)
                {
                    arg.ViewManager.ChangeProgressBarMessage("Получение информации о пользователе через номер карты.");
                    userData = _sailPlayUserService.GetUserData(arg.Barcode);
                    cardNumber = arg.Barcode;
                }
                else
                {
                    _operationService.AddErrorMessage($"Значение '{arg.Barcode}' не было определено как телефон или карта.");
                    return false;
                }



                if (userData != null)
                {
                    // A not-found status creates the guest with the identifier actually scanned,
                    // e.g. phone set and cardNumber null for a phone scan.
                    if (userData.StatusCode == ResponceStatusCode.UserNotFound)
                    {
                        userData = _sailPlayUserService.CreateGuest(phone, cardNumber);

                        // Creation counts as failed when it returns null or any status other than
                        // Ok; the order is left unchanged in that case.
                        if (userData == null || userData.Status != ResponceStatus.Ok)
                        {
                            _operationService.AddErrorMessage("Не удалось получить информацию о госте.");
                            return false;
                        }

                        _orderUserService.AddUser(arg.Order, userData, arg.OperationService);
                        arg.Order.SetCheckInByHand(false, arg.OperationService, _credentials, _logger);
                        return true;
                    }
                }
                _orderUserService.AddUser(arg.Order, userData, arg.OperationService);
                arg.Order.SetCheckInByHand(false, arg.OperationService, _credentials, _logger);
                return true;
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so one bad scan does not end the
                // subscription.
                _logger?.Error(e, e.Message);
                return false;
            }
        }

        public void Dispose()
        {

            // Stops further scans from reaching this handler.
            _subscription.Dispose();
            GC.SuppressFinalize(this);

        }
    }
}
