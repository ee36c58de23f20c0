/*
 * Equality and hashing for PlaylistID keys, using the enum's integer value as the hash.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	public struct PlaylistIDComparer : IEqualityComparer<PlaylistID>
	{
		public bool Equals(PlaylistID x, PlaylistID y)
		{
			return x == y;
		}

		public int GetHashCode(PlaylistID obj)
		{
			return (int)obj;
		}
	}
}
