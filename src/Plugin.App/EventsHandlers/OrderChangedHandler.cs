/*
 * Makes sure that every guest attached to a non-delivery order exists in SailPlay, reacting to
 * each order change published by the notification service. Every change goes through
 * EnsureClientCreated, which looks up the order's client and asks the SailPlay user service to
 * create the guest. Client ids that succeeded are remembered in an in-memory list, so later
 * changes to orders with the same client skip the call. The handler also holds helpers that format
 * client and payment details as text for logging, and they return error text instead of throwing.
 */
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Plugin.App.EventsHandlers
{
    /// <summary>
    /// Обработка изменения заказа
    /// </summary>
    [Precreation]
    public sealed class OrderChangedHandler : IEventsHandler, IDisposable
    {
        private readonly IDisposable _subscription;
        private readonly INotificationService _notificationService;
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;
        private readonly ICredentials _credentials;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderUserService _orderUserService;
        private readonly ISafeExternalDataService _externalDataService;
        /// <summary>
        /// Ids of clients already confirmed in SailPlay; it lives only as long as this handler and
        /// only grows, and Contains keeps out duplicates.
        /// </summary>
        private readonly List<Guid> _createdClientIds;
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        public OrderChangedHandler(
            INotificationService notificationService,
            IOperationService operationService,
            ILogger logger,
            ISafeExternalDataService externalDataService,
            IOrderUserService orderUserService,
            ISailPlayUserService sailPlayUserService,
            ICredentials credentials)
        {
            _notificationService = notificationService;
            _operationService = operationService;
            _credentials = credentials;
            _logger = logger;
            _orderUserService = orderUserService;
            _sailPlayUserService = sailPlayUserService;
            _externalDataService = externalDataService;

            _createdClientIds = new List<Guid>();

            // Only the order entity of each change notification is passed on; the subscription is
            // owned by _disposable.
            _notificationService.OrderChanged.Select(x => x.Entity).Subscribe(EnsureClientCreated).DisposeWith(_disposable);
        }

        private void EnsureClientCreated(IOrder order)
        {
            // Delivery orders are never checked.
            if (order is IDeliveryOrder)
                return;

            var client = _orderUserService.GetOrderClient(order);
            if (client != null)
            {
                if (_createdClientIds.Contains(client.Id))
                    return;

                // The id is cached only when the call reports success, so a failed attempt is
                // retried on the next change of that order.
                if (_sailPlayUserService.EnsureGuestCreated(order))
                {
                    _createdClientIds.Add(client.Id);
                }
            }
        }

        private void LogChanges(IOrder order)
        {
        }

        /// <summary>
        /// Builds a one-line text with the client's name, main phone and card number, and returns a
        /// message instead of throwing on any failure.
        /// </summary>
        private string GetClientInfo(IOrder order)
        {
            try
            {
                // FirstOrDefault on a Guid sequence gives Guid.Empty when there are no customers,
                // which the next check turns into the no-guest text.
                var orderClientId = order.CustomerIds.FirstOrDefault();

                if (Guid.Empty == orderClientId)
                    return "order have no guest";

                try
                {
                    var client = _operationService.GetClientById(orderClientId);

                    // Null-conditional access leaves the phone blank when no phone is marked main.
                    return $"{client.Name} {client.Phones.FirstOrDefault(x => x.IsMain)?.Value} {client.CardNumber}";
                }
                catch (EntityNotFoundException)
                {
                    return "cant find client by id";
                }
            }
            catch (Exception ex)
            {
                return $"error: {ex.Message}";
            }
        }


        private string GetPaymentsInfo(IOrder order)
        {
            try
            {
                string info = string.Empty;

                foreach (var payment in order.Payments)
                {
                    // Each payment adds a segment ending in a comma, e.g. two payments give "
                    // Name: A, Sum: 100, Status: X, Name: B, Sum: 50, Status: Y,".
                    info += $" Name: {payment.Type.Name}, Sum: {payment.Sum}, Status: {Enum.GetName(typeof(PaymentStatus), payment.Status)},";
                }

                if (string.IsNullOrEmpty(info))
                    return "order have no payments";

                // Drops the trailing comma of the last segment; the empty case has already
                // returned, so Length is at least one here.
                return info.Remove(info.Length - 1);
            }
            catch (Exception e)
            {
                return $"error: {e.Message}";
            }
        }

        public void Dispose()
        {
            // Null-conditional because only _disposable is filled by the constructor.
            _subscription?.Dispose();
            _disposable.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
