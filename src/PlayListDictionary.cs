/*
 * Non-generic, serializable string-to-Playlist dictionary used as the library's serialized
 * playlist field.
 */
using System;
using UnityEngine;

namespace Reptile
{
	[Serializable]
	public class PlayListDictionary : SerializableDictionary<string, Playlist>
	{
	}
}
