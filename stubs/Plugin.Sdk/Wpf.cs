// Stand-in of the maker's WPF SDK (Plugin.Sdk.Wpf). WPF does not run here: ResourceService and DialogService are plain
// stand-ins, the validators and CheckAdminPermission do their work.
using FluentValidation;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Validators
{
    public class PhoneValidator : AbstractValidator<string>
    {
        public PhoneValidator() => RuleFor(x => x).NotEmpty().Matches(@"^(\+7|7|8)\d{10}$");
    }

    public class CardNumberValidator : AbstractValidator<string>
    {
        public CardNumberValidator() => RuleFor(x => x).NotEmpty().Matches(@"^\d{6,20}$");
    }
}

namespace Plugin.Sdk.Wpf.Services
{
    // Names the theme's resources that WPF would merge into the application's resources
    public abstract class ResourceService
    {
        public static string Theme { get; private set; }

        protected abstract bool IsDarkTheme { get; }

        protected void Load() => Theme = IsDarkTheme ? "Themes/Dark.xaml" : "Themes/Light.xaml";
    }

    public class DialogService(IOperationService operations) : Interfaces.IDialogService
    {
        public void ShowNotification(string title, string text, string button) =>
            operations.AddNotificationMessage($"{title}: {text} [{button}]");
    }
}

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService { void ShowNotification(string title, string text, string button); }
}

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ViewManagerExtensions
    {
        public static bool CheckAdminPermission(this IViewManager viewManager)
        {
            var pin = viewManager.ShowInputDialog("Введите пин-код администратора");
            return pin != null && PluginContext.Operations.GetUserByPin(pin)?.IsAdmin == true;
        }
    }
}
