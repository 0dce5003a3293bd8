/*
 * Runs the plug-in inside the in-memory host and checks what guests, orders, messages and files
 * end up with. Each test starts the plug-in on a new host, temp folder and random phone, answers
 * its dialogs through pre-filled console input, and drives it with buttons, scans, stornos and
 * terminal tasks. Parallel runs are off because tests share static state: PluginContext,
 * TerminalServiceClient.Current, the SailPlay store per server address, an environment variable
 * and the console.
 */
using Clients.SailPlay;
using Front;
using Plugin.Sdk.Wpf.Services;
using Resto.Front.Api;
using System.Text.Json;
using TerminalService.Sdk;
using TerminalService.Sdk.Enums;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class PluginTests : IDisposable
{
    private const string Loyalty = "Лояльность", Configurator = "Конфигурация SailPlay", Nomenclature = "Отправка номенклатуры SailPlay";
    private readonly FrontHost _host = new();
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private readonly SailPlayClient _sailPlay = new("https://sailplay.net");
    /// <summary>
    /// Eleven digits starting 79, fresh per test because the shared SailPlay store keeps earlier
    /// tests' guests; _phone[1..] drops the 7 and serves as a 10-digit card.
    /// </summary>
    private readonly string _phone = "79" + Random.Shared.NextInt64(100000000, 999999999);
    private IFrontPlugin _plugin;

    private void Start()
    {
        Environment.SetEnvironmentVariable("SAILPLAY_PLUGIN_DIR", _dir);
        _plugin = _host.Start();
    }

    private Order NewOrder(bool delivery = false, int product = 1)
    {
        var order = _host.NewOrder(delivery);
        _host.AddItem(order, _host.Products[product], 1);
        return order;
    }

    private void Press(string caption, Order order, params string[] answers)
    {
        // Each answer is one console line read by the next dialog; a missing answer reads as end
        // of input, which the host turns into a cancel.
        Console.SetIn(new StringReader(string.Join("\n", answers)));
        _host.PressButton(caption, order);
    }

    private (TerminalTaskStatus Status, string Result) Task(string method, object payload)
    {
        var id = TerminalServiceClient.Current.Deliver(method, JsonSerializer.Serialize(payload));
        return TerminalServiceClient.Current.Completions.Where(x => x.Id == id).Select(x => (x.Status, x.Result)).Single();
    }

    private bool HasLoyaltyButton() { lock (_host.Buttons) return _host.Buttons.Exists(x => x.Caption == Loyalty); }

    /// <summary>
    /// An unknown phone gives SailPlay's not-found object, whose Points is 0.
    /// </summary>
    private decimal Points => _sailPlay.GetUserByPhone(_phone).Points;

    public void Dispose() => _plugin?.Dispose();

    [Fact]
    public void StartAddsButtonsAndDisposeRemovesThem()
    {
        Start();
        Assert.Equal([Configurator, Nomenclature, Loyalty], _host.Buttons.Select(x => x.Caption));
        _plugin.Dispose();
        Assert.Empty(_host.Buttons);
        Assert.False(_host.ScanBarcode(NewOrder(), _phone));
    }

    [Fact]
    public void BarcodeScanFindsOrCreatesGuest()
    {
        Start();
        var order = NewOrder();
        Assert.True(_host.ScanBarcode(order, _phone));
        // An unknown phone creates the SailPlay guest with the 100 welcome points and an iikoFront
        // client on the order.
        Assert.Equal(100, Points);
        Assert.Equal(_phone, _host.GetClientById(order.CustomerIds[0]).Phones[0].Value);
        Assert.Equal("False", order.ExternalData["CheckInByHand"]);

        // The 10-digit card starts with 9, so it fails the SDK's phone pattern (7, 8 or +7, then
        // ten digits) and matches its 6 to 20 digit card pattern.
        _sailPlay.AddUser(null, _phone[1..]);
        Assert.True(_host.ScanBarcode(order = NewOrder(), _phone[1..]));
        Assert.Equal(_phone[1..], _host.GetClientById(order.CustomerIds[0]).CardNumber);

        Assert.False(_host.ScanBarcode(order, "abc"));
        Assert.Contains("Ошибка: Значение 'abc' не было определено как телефон или карта.", _host.Messages);
    }

    [Fact]
    public void OrderChangeCreatesClientInSailPlayButNotForDelivery()
    {
        Start();
        // A delivery order creates no SailPlay guest, so Points reads 0; the same client on a hall
        // order creates one with 100.
        _host.AddClientToOrder(null, NewOrder(true), _host.CreateClient("", _phone, null, null));
        Assert.Equal(0, Points);
        _host.AddClientToOrder(null, NewOrder(), _host.CreateClient("", _phone, null, null));
        Assert.Equal(100, Points);
    }

    [Fact]
    public void LoyaltyDialogWritesOffAndStornoReturnsPoints()
    {
        Start();
        var order = NewOrder();
        _host.ScanBarcode(order, _phone);
        Press(Loyalty, order, "40");
        Assert.Equal(60, Points);
        _host.Storno(order);
        Assert.Equal(100, Points);
    }

    [Fact]
    public void LoyaltyButtonWithoutClientChoosesGuestAndCapsPoints()
    {
        Start();
        _sailPlay.AddUser(_phone, null);
        var order = NewOrder(product: 0);
        // Answers: 1 picks search by phone, then the phone, then 1000 points; Капучино at 180 caps
        // at min(100, floor(180 × 0.5)) = 90, leaving 10.
        Press(Loyalty, order, "1", _phone, "1000");
        Assert.Equal("True", order.ExternalData["CheckInByHand"]);
        Assert.Equal(10, Points);

        // No dialog opens for a delivery order, since every dialog adds a message.
        var count = _host.Messages.Count;
        Press(Loyalty, NewOrder(true), "1", _phone, "10");
        Assert.Equal(count, _host.Messages.Count);
    }

    [Fact]
    public void ConfiguratorTogglesLoyaltyButtonForAdministratorOnly()
    {
        Start();
        // The configurator sits in the plug-ins menu, so no order is passed. Answers: admin PIN
        // 1111, item 3 toggles hiding the Loyalty button, item 4 saves.
        Press(Configurator, null, "1111", "3", "4");
        Assert.True(SpinWait.SpinUntil(() => !HasLoyaltyButton(), 5000));
        Assert.Contains("\"HideLoyaltyButton\":true", File.ReadAllText(_dir + "/terminal/sailplay_plugin_config.json"));
        Press(Configurator, null, "1111", "3", "4");
        Assert.True(SpinWait.SpinUntil(HasLoyaltyButton, 5000));

        // PIN 2222 is not an administrator, so both admin-only buttons refuse with an error.
        Press(Configurator, null, "2222");
        Press(Nomenclature, null, "2222");
        Assert.Equal(2, _host.Messages.Count(x => x.StartsWith("Ошибка: Для ")));
    }

    [Fact]
    public void NomenclatureIsSentForAdministrator()
    {
        Start();
        Press(Nomenclature, null, "1111");
        // Waits for the finish message, then checks the start message and that every host product
        // reached SailPlay by name and price.
        Assert.True(SpinWait.SpinUntil(() => _host.Messages.Contains("Завершена синхронизация номенклатуры."), 5000));
        Assert.Contains("Запущена синхронизация номенклатуры.", _host.Messages);
        Assert.All(_host.Products, p => Assert.Contains(_sailPlay.Products, x => x.Name == p.Name && x.Price == p.Price));
    }

    [Fact]
    public void GuestCheckinTask()
    {
        Start();
        _sailPlay.AddUser(_phone, _phone[1..]);
        var order = NewOrder();
        // Чизкейк at 320 gives earn floor(320 × 0.05) = 16 and cap min(100, 160) = 100; spending
        // it all leaves 0, so the 16 are not credited yet.
        var (status, result) = Task("guest_checkin", new { OrderId = order.Id, GuestPhone = _phone, IsBonusesSpendMax = true });
        Assert.Equal(TerminalTaskStatus.Finished, status);
        Assert.Contains("\"pointsToEarn\":16,\"maxPointsToSpend\":100},\"writeOffResult\":{\"bonusesSpend\":100", result);
        Assert.Equal(0, Points);

        Assert.Equal(TerminalTaskStatus.Finished, Task("guest_checkin", new { OrderId = NewOrder().Id, GuestCard = _phone[1..] }).Status);
        Assert.Contains("не была передана", Task("guest_checkin", new { OrderId = order.Id }).Result);
    }

    [Fact]
    public void WriteOffTaskCapsAtMaximum()
    {
        Start();
        var order = NewOrder();
        _host.ScanBarcode(order, _phone);
        // Asking for 500 of 100 spends 100 and warns, and the task still finishes; no amount, or
        // an order without a guest, ends in Error.
        Assert.Equal((TerminalTaskStatus.Finished, "{\"bonusesSpend\":100,\"warnMessage\":\"В таске списания запрошено большее количество бонусов (500) чем доступно (100)\"}"),
            Task("write_off_points", new { OrderId = order.Id, BonusesSpend = 500 }));
        Assert.Equal(0, Points);
        Assert.Equal(TerminalTaskStatus.Error, Task("write_off_points", new { OrderId = order.Id }).Status);
        Assert.Equal(TerminalTaskStatus.Error, Task("write_off_points", new { OrderId = NewOrder().Id, BonusesSpend = 10 }).Status);
    }

    [Fact]
    public void ConfigurationComesFromBaseFileElseOldFile()
    {
        var terminal = Directory.CreateDirectory(_dir + "/terminal").FullName;
        // The base file wins over the older file: its server comes out trimmed and as https in the
        // terminal's file, and the older DarkMode is not used, so the theme is light.
        File.WriteAllText(terminal + "/base.sailplay_plugin_config.json", "{\"FirstSailPlayAccount\":{\"Server\":\" http://sp.test\"}}");
        File.WriteAllText(_dir + "/SailPlayPluginConfig.json", "{\"DarkMode\":true}");
        Start();
        Assert.Contains("https://sp.test", File.ReadAllText(terminal + "/sailplay_plugin_config.json"));
        Assert.Equal("Themes/Light.xaml", ResourceService.Theme);
        _plugin.Dispose();

        Directory.Delete(terminal, true);
        Start();
        Assert.Equal("Themes/Dark.xaml", ResourceService.Theme);
    }
}
