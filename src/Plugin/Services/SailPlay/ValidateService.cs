/*
 * Two SailPlay-side services: a barcode pre-check that answers true only for a null, empty or
 * whitespace scan, and an external-data service with no members.
 */
using Plugin.App.Interfaces;

namespace Plugin.App.Services.SailPlay
{
    public sealed class ValidateService : IValidateService
    {
        // An empty scan names no guest to check in, so it is left to iikoFront
        public bool QuickCheckin(string barcode) => string.IsNullOrWhiteSpace(barcode);
    }

    public sealed class SafeExternalDataService : ISafeExternalDataService
    {
    }
}
