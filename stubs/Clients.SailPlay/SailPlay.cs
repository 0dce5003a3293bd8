// Stand-in of the SailPlay client (Clients.SailPlay) over a small in-process replacement of the SailPlay service, one per
// server address: guests by phone and card with a points balance, purchase calculation, purchases with points spent, products.
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using System.Collections.Concurrent;

namespace Clients.SailPlay.Enums
{
    public enum ResponceStatus { Ok, Error }

    public enum ResponceStatusCode { Ok, UserNotFound }
}

namespace Clients.SailPlay.Models
{
    public class UserData
    {
        public ResponceStatus Status { get; set; }
        public ResponceStatusCode StatusCode { get; set; }
        public string Phone { get; set; }
        public string Card { get; set; }
        public decimal Points { get; set; }
    }

    public record CalcData(decimal PointsToEarn, decimal MaxPointsToSpend);

    public record CartItem(string Sku, decimal Quantity, decimal Sum);

    public record Product(string Sku, string Name, decimal Price);
}

namespace Clients.SailPlay
{
    public class SailPlayClient
    {
        /// <summary>
        /// Points here are fixed shares of the cart sum, not computed by the service's own loyalty
        /// rules. For example, a cart of 1000 earns floor(50) = 50, and at most floor(500) = 500
        /// can be spent, never more than the guest holds.
        /// </summary>
        private const decimal WelcomePoints = 100, EarnShare = 0.05m, SpendShare = 0.5m;
        private static readonly ConcurrentDictionary<string, Service> Services = new();
        private readonly Service _service;

        /// <summary>
        /// Clients made for the same server address share one in-memory service, so its guests,
        /// purchases and products last only while the process runs.
        /// </summary>
        public SailPlayClient(string server) => _service = Services.GetOrAdd(server, _ => new Service());

        private sealed class Service
        {
            public readonly List<UserData> Users = new();
            public readonly Dictionary<string, (UserData User, decimal Points, decimal Earned)> Purchases = new();
            public readonly Dictionary<string, Product> Products = new();
        }

        public IReadOnlyCollection<Product> Products { get { lock (_service) return _service.Products.Values.ToList(); } }

        public UserData GetUserByPhone(string phone) => Find(x => x.Phone == phone);

        public UserData GetUserByCard(string card) => Find(x => x.Card == card);

        public UserData AddUser(string phone, string card)
        {
            var user = new UserData { Phone = phone, Card = card, Points = WelcomePoints };
            lock (_service) _service.Users.Add(user);
            return user;
        }

        public CalcData Calc(UserData user, IReadOnlyList<CartItem> cart)
        {
            var sum = cart.Sum(x => x.Sum);
            lock (_service)
                return new CalcData(Math.Floor(sum * EarnShare), Math.Min(user.Points, Math.Floor(sum * SpendShare)));
        }

        // A new purchase of the same order replaces the one before; points are earned once it is confirmed
        public void AddPurchase(string orderNumber, UserData user, IReadOnlyList<CartItem> cart, decimal points, bool confirm)
        {
            lock (_service)
            {
                DeletePurchase(orderNumber);
                var calc = Calc(user, cart);
                if (points > calc.MaxPointsToSpend)
                    throw new InvalidOperationException($"Можно списать не более {calc.MaxPointsToSpend} баллов");
                var earned = confirm ? calc.PointsToEarn : 0;
                user.Points += earned - points;
                _service.Purchases[orderNumber] = (user, points, earned);
            }
        }

        public void DeletePurchase(string orderNumber)
        {
            lock (_service)
                if (_service.Purchases.Remove(orderNumber, out var purchase))
                    purchase.User.Points += purchase.Points - purchase.Earned;
        }

        public void AddProducts(IEnumerable<Product> products)
        {
            lock (_service)
                foreach (var product in products)
                    _service.Products[product.Sku] = product;
        }

        private UserData Find(Func<UserData, bool> match)
        {
            lock (_service)
                return _service.Users.FirstOrDefault(match) ?? new UserData { Status = ResponceStatus.Error, StatusCode = ResponceStatusCode.UserNotFound };
        }
    }
}
