// The host stand-in's console: starts the plug-in as iikoFront does and lets a user play the host.
using Front;
using TerminalService.Sdk;

var host = new FrontHost();
using var plugin = host.Start();
Order order = null;
const string Help = "order | delivery | item <N> | client <телефон> [карта] | scan <код> | button <N> | storno | task <метод> <json> | show | exit";
Console.WriteLine(Help);
while (Console.ReadLine()?.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries).Append("").ToArray() is { } words && words[0] != "exit")
{
    try
    {
        switch (words[0])
        {
            case "order" or "delivery":
                Console.WriteLine((order = host.NewOrder(words[0] == "delivery")).Id);
                break;
            case "item":
                host.AddItem(order, host.Products[int.Parse(words[1]) - 1], 1);
                break;
            case "client":
                host.AddClientToOrder(null, order, host.CreateClient("Гость", words[1], words[2] == "" ? null : words[2], null));
                break;
            case "scan":
                Console.WriteLine(host.ScanBarcode(order, words[1]) ? "Принят плагином" : "Не принят плагином");
                break;
            case "button":
                host.PressButton(host.Buttons[int.Parse(words[1]) - 1].Caption, order);
                break;
            case "storno":
                host.Storno(order);
                break;
            case "task":
                var id = TerminalServiceClient.Current.Deliver(words[1], words[2]);
                Console.WriteLine(TerminalServiceClient.Current.Completions.Find(x => x.Id == id));
                break;
            case "show":
                Console.WriteLine(string.Join("\n", host.Products.Select((x, i) => $"item {i + 1}: {x}")
                    .Concat(host.Buttons.Select((x, i) => $"button {i + 1}: {x.Caption}"))
                    .Append($"{order}: {string.Join(", ", order?.Items.Select(x => x.Product.Name) ?? [])}; " +
                        $"{host.Clients.Find(x => order?.CustomerIds.Contains(x.Id) == true)}; {string.Join(", ", order?.ExternalData ?? [])}")));
                break;
            default:
                Console.WriteLine(Help);
                break;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine($"Ошибка: {e.Message}");
    }
}
