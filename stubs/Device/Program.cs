// Stand-in for the phone, as a console: dotnet run --project stubs/Device [-- --data <folder>]
// Reads one command a line (screen, tap ID, type ID TEXT, enter ID, check ID, select ID N, row ID N, menu ID,
// dialog BUTTON, back, scan CODE, push TITLE|BODY[|{data}], notification, start ACTIVITY [key=value ...], pref KEY VALUE, quit)
// and prints the screen after each.
using System;

namespace WelveVo.Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var data = "data";
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--data") data = args[i + 1];
            var phone = new Phone(data);
            Console.Write(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                Console.WriteLine("> " + line);
                try { Console.Write(phone.Execute(line)); }
                catch (Exception e) { Console.WriteLine("! " + e.Message); }
            }
            return 0;
        }
    }
}
