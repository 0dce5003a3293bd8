/*
 * Removes an order from the SailPlay loyalty system when the front reports it as storned. The
 * constructor subscribes OnOrderStorned to the OrderStorned stream and keeps the subscription in a
 * CompositeDisposable. For each event the handler resolves the loyalty service from the lifetime
 * scope and calls DeleteOrder, logging any exception so that later events still arrive. Dispose
 * releases the subscription.
 */
using Autofac;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Serilog;
using System;
using System.Reactive.Disposables;

namespace Plugin.App.EventsHandlers
{
    /// <summary>
    /// Обработка сторнирования заказа
    /// </summary>
    [Precreation]
    public sealed class OrderStornedHandler : IEventsHandler, IDisposable
    {
        private readonly IDisposable _subscription;
        private readonly INotificationService _notificationService;
        private readonly ILogger _logger;
        private readonly ILifetimeScope _scope;

        public OrderStornedHandler(
            INotificationService notificationService,
            ILogger logger,
            ILifetimeScope lifetimeScope)
        {
            _notificationService = notificationService;
            _logger = logger;
            _scope = lifetimeScope;

            // Wrapping the single subscription in a CompositeDisposable lets Dispose release
            // everything with one call.
            _subscription =
            new CompositeDisposable
                {
                    _notificationService.OrderStorned.Subscribe(OnOrderStorned),
                };
        }

        /// <summary>
        /// A fresh resolve on every access; nothing is cached between storno events.
        /// </summary>
        public ILoyaltySailPlayService LoyaltyService => _scope.Resolve<ILoyaltySailPlayService>();

        private void OnOrderStorned((Resto.Front.Api.Data.Orders.IOrder Order, Guid Guid, Resto.Front.Api.Data.Security.IUser User) arg)
        {
            try
            {
                // Only the order from the event tuple is used; the Guid and user are ignored.
                LoyaltyService.DeleteOrder(arg.Order);
            }
            catch (Exception e)
            {
                // Swallowing the exception keeps the storno subscription alive for later orders.
                _logger.Error(e, e.Message);
            }
        }



        public void Dispose()
        {
            _subscription.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
