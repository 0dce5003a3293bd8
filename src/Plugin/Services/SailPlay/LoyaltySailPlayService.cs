/*
 * Talks to SailPlay on behalf of an iikoFront order. Each call resolves the order's guest to
 * SailPlay user data and turns the order lines into a cart. It then calculates, records or deletes
 * the purchase, keyed by the order id. A fresh client is obtained for every request.
 */
using Clients.SailPlay;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Services.SailPlay
{
    public sealed class LoyaltySailPlayService(Func<SailPlayClient> client, ISailPlayUserService sailPlayUserService,
        IOrderUserService orderUserService, ILogger logger) : ILoyaltySailPlayService
    {
        public CalcData GetCalc(IOrder order) => client().Calc(GetGuest(order), GetCart(order));

        public decimal GetPointsMax(IOrder order) => GetCalc(order).MaxPointsToSpend;

        public void AddProvisionalPoints(decimal points, IOrder order, bool confirm)
        {
            client().AddPurchase(order.Id.ToString(), GetGuest(order), GetCart(order), points, confirm);
            logger.Information("Заказ {OrderId}: списано {Points} баллов", order.Id, points);
        }

        public void DeleteOrder(IOrder order)
        {
            client().DeletePurchase(order.Id.ToString());
            logger.Information("Заказ {OrderId}: покупка SailPlay удалена", order.Id);
        }

        /// <summary>
        /// Throws when the order has no guest or SailPlay does not answer Ok, so no calculation or
        /// purchase is sent for an unknown guest.
        /// </summary>
        private UserData GetGuest(IOrder order)
        {
            var orderClient = orderUserService.GetOrderClient(order) ?? throw new InvalidOperationException("У заказа нет гостя.");
            var userData = sailPlayUserService.GetUserData(orderClient);
            return userData?.Status == ResponceStatus.Ok ? userData : throw new InvalidOperationException("Гость заказа не найден в SailPlay.");
        }

        /// <summary>
        /// Makes one cart item per order line, with the product number, amount and sum; two lines
        /// of the same product stay separate items.
        /// </summary>
        private static List<CartItem> GetCart(IOrder order) => order.Items.Select(x => new CartItem(x.Product.Number, x.Amount, x.Sum)).ToList();
    }
}
