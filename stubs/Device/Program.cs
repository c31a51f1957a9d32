// The phone's screen and touch (stand-in of an Android device): loads the app, launches the named
// launcher activity, then reads one command a line, runs it, runs the UI until idle and prints the
// screen and the new log lines.
using System;
using System.Linq;
using StandIn;

static class Program
{
    const string Help = "commands: tap ID | type ID TEXT | select ID POS | item ID POS | menu ID | button TEXT | pick PATH | cancel"
        + " | back | crop X Y W H | set KEY VALUE | offline | online | save ID FILE | screen | quit";

    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project stubs/Device -- ImageMemeActivity|NewSelectImageActivity");
            return 2;
        }
        var phone = new Phone(typeof(ModernMemeMaker.Resource).Assembly);
        // One bool covers every permission: GrantPermissions is false only when DEVICE_PERMISSIONS
        // is "deny". Android lets the user answer each permission on its own.
        phone.GrantPermissions = Environment.GetEnvironmentVariable("DEVICE_PERMISSIONS") != "deny";
        phone.Launch(args[0]);
        Show(phone);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            Console.WriteLine("> " + line);
            var parts = line.Split(' ', 2);
            string rest = parts.Length > 1 ? parts[1] : "";
            string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (parts[0])
                {
                    case "tap": phone.Tap(rest); break;
                    case "type":
                        var field = rest.Split(' ', 2);
                        phone.Type(field[0], field.Length > 1 ? field[1] : "");
                        break;
                    case "select": phone.Select(words[0], int.Parse(words[1])); break;
                    case "item": phone.Item(words[0], int.Parse(words[1])); break;
                    case "menu": phone.Menu(rest); break;
                    case "button": phone.Button(rest); break;
                    case "pick": phone.Pick(rest); break;
                    case "cancel": phone.Cancel(); break;
                    case "back": phone.Back(); break;
                    case "crop":
                        var n = words.Select(int.Parse).ToArray();
                        phone.Crop(n[0], n[1], n[2], n[3]);
                        break;
                    case "set":
                        var kv = rest.Split(' ', 2);
                        phone.Set(kv[0], kv.Length > 1 ? kv[1] : "");
                        break;
                    case "offline": phone.SetOnline(false); break;
                    case "online": phone.SetOnline(true); break;
                    case "save": phone.Save(words[0], words[1]); break;
                    case "screen": break;
                    case "quit": return 0;
                    default: Console.WriteLine(Help); continue;
                }
                phone.RunUntilIdle();
            }
            catch (Exception e) when (e is InvalidOperationException || e is ArgumentException || e is FormatException
                || e is IndexOutOfRangeException || e is System.IO.IOException)
            {
                Console.WriteLine("error: " + e.Message);
            }
            Show(phone);
        }
        return 0;
    }

    static void Show(Phone phone)
    {
        Console.Write(phone.Screen());
        foreach (var l in phone.NewLogLines())
            Console.WriteLine("log: " + l);
        Console.Out.Flush();
    }
}
