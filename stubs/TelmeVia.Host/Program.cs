// Stands in for the Android host: runs the app against the server at SettingsHelper.UrlBase, reading
// one action a line from standard input (see README) and printing the screen after each.
using TelmeVia.Host;

var host = new AppHost();
Console.WriteLine(host.Start());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    try
    {
        Console.WriteLine(host.Do(line));
    }
    catch (Exception e)
    {
        Console.WriteLine("(" + e.Message + ")");
    }
}
