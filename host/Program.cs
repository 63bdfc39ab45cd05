using System;
using UnityEngine;

namespace GameHost
{
    /// <summary>
    /// The start: does what the Unity player would. Builds BootScene, then reads one typed command a line.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            Host.Start();
            Console.WriteLine("Commands: look | click NAME | type NAME TEXT | key KEYCODE | mouse X Y | wait SECONDS | quit");
            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                string output = Host.Execute(line);
                if (output.Length > 0) Console.Write(output);
            }
            return 0;
        }
    }
}
