using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin.App.Extensions
{
    public static class OrderExtensions
    {
        // The flag is kept on the order in iikoFront as its external data
        public static void SetCheckInByHand(this IOrder order, bool value, IOperationService operationService, ICredentials credentials, ILogger logger)
        {
            operationService.AddOrderExternalData("CheckInByHand", value.ToString(), order, credentials);
            logger.Information("Заказ {OrderId}: чекин вручную {Value}", order.Id, value);
        }
    }
}
