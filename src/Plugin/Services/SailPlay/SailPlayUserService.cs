/*
 * Finds, creates and checks SailPlay guests, keyed by the iikoFront client's main phone or card
 * number. Every request goes through a newly resolved client.
 */
using Clients.SailPlay;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Services.SailPlay
{
    public sealed class SailPlayUserService(Func<SailPlayClient> client, IOrderUserService orderUserService, ILogger logger) : ISailPlayUserService
    {
        public UserData GetUserDataByPhone(string phone) => client().GetUserByPhone(phone);

        public UserData GetUserData(string cardNumber) => client().GetUserByCard(cardNumber);

        /// <summary>
        /// A main phone always wins, even when SailPlay does not find it. The card is tried only
        /// when there is no main phone, and null is returned when neither exists.
        /// </summary>
        public UserData GetUserData(IClient orderClient)
        {
            var phone = MainPhone(orderClient);
            if (!string.IsNullOrWhiteSpace(phone))
                return GetUserDataByPhone(phone);
            return string.IsNullOrWhiteSpace(orderClient.CardNumber) ? null : GetUserData(orderClient.CardNumber);
        }

        public UserData CreateGuest(string phone, string cardNumber)
        {
            var userData = client().AddUser(phone, cardNumber);
            logger.Information("Гость SailPlay {Phone} {Card} создан: {Status}", phone, cardNumber, userData.StatusCode);
            return userData;
        }

        /// <summary>
        /// Returns false when the order has no client. A UserNotFound answer triggers creation with
        /// the client's main phone and card, while any other non-Ok status returns false without
        /// creating a guest.
        /// </summary>
        public bool EnsureGuestCreated(IOrder order)
        {
            var orderClient = orderUserService.GetOrderClient(order);
            var userData = orderClient == null ? null : GetUserData(orderClient);
            if (userData?.StatusCode == ResponceStatusCode.UserNotFound)
                userData = CreateGuest(MainPhone(orderClient), orderClient.CardNumber);
            return userData?.Status == ResponceStatus.Ok;
        }

        /// <summary>
        /// Returns the first phone flagged as main, or null when none is flagged.
        /// </summary>
        private static string MainPhone(IClient orderClient) => orderClient.Phones.FirstOrDefault(x => x.IsMain)?.Value;
    }
}
