// Stand-in for the phone platform (Android with Xamarin's renderers), which cannot run here:
// the phone as a console program. It starts the app, prints the shown page after each action
// once the main thread is idle, and reads one command a line (see Screen.Help).
using System;
using System.Text;

namespace BrameBex.Host
{
    static class Program
    {
        static int Main()
        {
            Console.OutputEncoding = Encoding.UTF8;
            Platform.AlertRaised += alert => Console.WriteLine(alert.Accept == null
                ? $"!! {alert.Title}: {alert.Message}  [{alert.Cancel}]"
                : $"!! {alert.Title}: {alert.Message}  1 = {alert.Accept}, 2 = {alert.Cancel}");
            Console.WriteLine(Screen.Help);
            try { Platform.StartApp(); }
            catch (TimeoutException e) { Console.WriteLine("(" + e.Message + ")"); }
            while (!Platform.QuitRequested)
            {
                var alert = Platform.PendingAlert;
                if (alert == null) Screen.Print();
                else Console.WriteLine($"(answer the alert: 1 = {alert.Accept}, 2 = {alert.Cancel})");
                Console.Write("> ");
                var command = Console.ReadLine();
                if (command == null) break;
                if (Console.IsInputRedirected) Console.WriteLine(command);
                if (command.Trim() == "quit") break;
                try
                {
                    var message = Screen.Run(command);
                    if (message != null) Console.WriteLine(message);
                }
                catch (TimeoutException e) { Console.WriteLine("(" + e.Message + ")"); }
                catch (Exception e) { Console.WriteLine("! " + e.Message); }
            }
            return 0;
        }
    }
}
