using System;
using Reptile;

namespace Host
{
    /// <summary>
    /// Starts the game in the console: each line is a Rewired action pressed for one frame (e.g.
    /// UISubmit, UIVertical, UICancel); an empty line lets a second pass; "quit" or the end of input
    /// quits as the engine does, so the game saves. After each input the selected UI element is
    /// printed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataFolder = GameHost.DefaultDataFolder;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataFolder = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("usage: Host [--data DIR]");
                    return 2;
                }
            }

            GameHost game = GameHost.Start(dataFolder);
            game.Settle();
            Console.WriteLine(GameHost.Screen());

            string line;
            while (!game.HasQuit && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit")
                {
                    break;
                }
                if (line.Length == 0)
                {
                    game.Step(60);
                }
                else if (!game.Press(line))
                {
                    Console.WriteLine("no binding for action: " + line);
                    continue;
                }
                Console.WriteLine(GameHost.Screen());
            }
            if (!game.HasQuit)
            {
                game.Quit();
            }
            return UnityEngine.Engine.ExitCode;
        }
    }
}
