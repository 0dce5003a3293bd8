/*
 * Links SailPlay guests to iikoFront orders. It finds or creates an iikoFront client for a guest
 * and attaches it to the order, and it reads back the order's first customer.
 */
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.Services.SailPlay
{
    public sealed class OrderUserService(IOperationService operations, ICredentials credentials) : IOrderUserService
    {
        public void AddUser(IOrder order, UserData userData, IOperationService operationService)
        {
            if (userData.Status != ResponceStatus.Ok)
                throw new InvalidOperationException("Гость не найден в SailPlay.");

            // The phone is the search key; the card is used only when the phone is null.
            var id = userData.Phone ?? userData.Card;
            // The first client found is reused; otherwise a new client named after the key is
            // created.
            var client = operationService.SearchClients(id).FirstOrDefault()
                ?? operationService.CreateClient($"Гость SailPlay {id}", userData.Phone, userData.Card, credentials);
            operationService.AddClientToOrder(credentials, order, client);
        }

        public IClient GetOrderClient(IOrder order)
        {
            // An order without customers yields Guid.Empty here, which is turned into null.
            var clientId = order.CustomerIds.FirstOrDefault();
            return clientId == Guid.Empty ? null : operations.GetClientById(clientId);
        }
    }
}
