/*
 * Uploads iikoFront's active products to SailPlay in a single call, each with its number, name and
 * price, and logs how many were sent.
 */
using Clients.SailPlay;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.Services.SailPlay
{
    public sealed class SailPlayBasketService(IOperationService operationService, Func<SailPlayClient> client, ILogger logger) : ISailPlayBasketService
    {
        public void SendNomenclature()
        {
            var products = operationService.GetActiveProducts().Select(x => new Product(x.Number, x.Name, x.Price)).ToList();
            client().AddProducts(products);
            logger.Information("В SailPlay отправлено товаров: {Count}", products.Count);
        }
    }
}
