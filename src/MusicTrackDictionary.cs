/*
 * Non-generic, serializable string-to-MusicTrack dictionary used as a serialized field by the
 * library and playlists.
 */
using System;
using UnityEngine;

namespace Reptile
{
	[Serializable]
	public class MusicTrackDictionary : SerializableDictionary<string, MusicTrack>
	{
	}
}
