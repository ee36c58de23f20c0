using System;
using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// An AI contestant of a race or score encounter: who it is, where it starts and the path it
	/// follows. The player is spawned for it when the encounter's intro starts.
	/// </summary>
	[Serializable]
	public class Racer
	{
		public Characters character;
		public int outfit;
		public MoveStyle moveStyle;
		public Crew crew;
		public Transform spawner;
		public PlayerAIPath path;

		/// <summary>
		/// A registered path with this id takes the place of path; -1 means none.
		/// </summary>
		public int pathID = -1;

		[NonSerialized]
		public Player player;
	}
}
