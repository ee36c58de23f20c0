// Stand-in for the Unity engine: the per-frame advance of what runs on time by itself (video players and playable directors, which so reach their end and raise its events even when nobody reads them, and playing directors evaluate their graphs; navigation agents, which walk).
using System.Collections.Generic;

namespace UnityEngine
{
    internal interface ITimeDriven
    {
        /// <summary>Catches up with Time; false once it no longer runs.</summary>
        bool AdvanceToNow();
    }

    internal static class TimeDriven
    {
        private static readonly List<ITimeDriven> Running = new List<ITimeDriven>();

        /// <summary>Keeps the player advanced each frame until it stops running.</summary>
        public static void Add(ITimeDriven player)
        {
            if (!Running.Contains(player))
            {
                Running.Add(player);
            }
        }

        /// <summary>For the engine loop, once a frame: advances every running player; destroyed or stopped ones are dropped.</summary>
        public static void Tick()
        {
            foreach (ITimeDriven player in Running.ToArray())
            {
                if (!(player as Object) || !player.AdvanceToNow())
                {
                    Running.Remove(player);
                }
            }
        }
    }
}
