using System;
using Reptile;

namespace Host
{
    /// <summary>
    /// Starts the game in the console: each line names Rewired actions held together (e.g. UISubmit,
    /// -UIVertical, MoveVertical Jump 10), for one frame or the number of frames the line ends with; an
    /// empty line lets a second pass; "quit" or the end of input quits as the engine does, so the game
    /// saves. After each input the selected UI element (in a stage with none, the player and HUD) is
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
            while (!game.HasQuit && (line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.WriteLine(Input(game, line));
            }
            if (!game.HasQuit)
            {
                game.Quit();
            }
            return UnityEngine.Engine.ExitCode;
        }

        /// <summary>
        /// One typed line: actions held together for the frames the line ends with (one without a number), then the game
        /// settles; an empty line lets a second pass. Returns what the program prints.
        /// </summary>
        public static string Input(GameHost game, string line)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                game.Step(60);
                return GameHost.Screen();
            }
            int frames = words.Length > 1 && int.TryParse(words[^1], out int count) ? count : 0;
            string[] actions = frames > 0 ? words[..^1] : words;
            return game.Hold(Math.Max(frames, 1), actions) ? GameHost.Screen() : "no binding for action: " + line.Trim();
        }
    }
}
