/*
 * Equality and hashing for MusicTrackID keys, using the enum's integer value as the hash.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	public struct MusicTrackIDComparer : IEqualityComparer<MusicTrackID>
	{
		public bool Equals(MusicTrackID x, MusicTrackID y)
		{
			return x == y;
		}

		public int GetHashCode(MusicTrackID obj)
		{
			return (int)obj;
		}
	}
}
