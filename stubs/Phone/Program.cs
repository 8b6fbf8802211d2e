// Stand-in for the phone (its Android/iOS head is not in the project): starts the app and reads the
// user's touches from the console, one command a line.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Phone;

var settings = JsonConvert.DeserializeObject<PhoneSettings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "phonesettings.json")));
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--user") settings.User = args[i + 1];
    if (args[i] == "--camera") settings.CameraPermission = Enum.Parse<Plugin.Permissions.Abstractions.PermissionStatus>(args[i + 1], true);
}

var phone = new PhoneHost(settings, Console.Out);
await phone.StartAsync();
// What the app changes by itself (e.g. a job's status from the cloud) shows without a command, as on a phone.
using var refresh = new Timer(_ => phone.MainThread.BeginInvoke(phone.Screen.PrintIfChanged), null, 1000, 1000);
phone.Print("commands: N (tap), type N text, pick N i, tab N, back, undo, ok, yes, no, scan FILE.png, share FILE [mime], sleep, resume, quit");
string line;
while ((line = Console.ReadLine()) != null)
{
    try
    {
        await phone.ExecuteAsync(line);
    }
    catch (Exception e)
    {
        phone.Print(e.GetBaseException().Message);
    }

    await Task.Delay(300);
    await phone.MainThread.InvokeAsync(phone.Screen.PrintIfChanged);
}
