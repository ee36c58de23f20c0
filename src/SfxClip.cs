/*
 * Serialized reference to a sound by collection id and clip id; an SfxCollectionID converts
 * implicitly to one whose clip id is AudioClipID.NONE.
 */
using System;
using UnityEngine;

namespace Reptile
{
	[Serializable]
	public struct SfxClip
	{
		public static implicit operator SfxClip(SfxCollectionID sfxCollectionID)
		{
			SfxClip sfxClip;
			sfxClip.collectionId = sfxCollectionID;
			sfxClip.audioClipId = AudioClipID.NONE;
			return sfxClip;
		}

		[SerializeField]
		[HideInInspector]
		public SfxCollectionID collectionId;

		[SerializeField]
		[HideInInspector]
		public AudioClipID audioClipId;
	}
}
