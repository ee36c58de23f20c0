/*
 * Plays an enemy's voice lines for hurt, death, attack, block, engage and spawn through the shared
 * AudioManager on one AudioSource. Each Play method rolls Random.value against its own
 * configurable chance, so a chance of 0 never plays. Every Play method except PlaySpawn stops the
 * source first, so a new line cuts off the one in progress. Init must run before any Play call
 * because it fetches the AudioManager from Core.
 */
using UnityEngine;

namespace Reptile
{
	public class EnemyVoices : MonoBehaviour
	{
		/// <summary>
		/// The clip-filter attributes below refer to this constant by name, and every Play call
		/// passes it as the collection.
		/// </summary>
		protected const SfxCollectionID collectionID = SfxCollectionID.CombatSfx;
		[SerializeField] private float chanceToPlayHurtAudio = 0.5f;
		[SerializeField] [AudioClipFilter(nameof(collectionID))]private AudioClipID hurtVO;
		[SerializeField] private float chanceToPlayDeathAudio = 1f;
		[SerializeField] [AudioClipFilter(nameof(collectionID))]private AudioClipID deathVO;
		[SerializeField] private float chanceToPlayAttackAudio = 1f;
		[SerializeField] [AudioClipFilter(nameof(collectionID))]private AudioClipID attacKVO;
		[SerializeField] private float chanceToPlayBlockAudio = 1f;
		[SerializeField] [AudioClipFilter(nameof(collectionID))]private AudioClipID blockVO;
		[SerializeField] private float chanceToPlayEngageAudio = 1f;
		[SerializeField] [AudioClipFilter(nameof(collectionID))]private AudioClipID engageVO;
		[SerializeField] private float chanceToPlaySpawnAudio = 1f;
		[SerializeField] [AudioClipFilter(nameof(collectionID))]private AudioClipID spawnVO;
		[SerializeField] private AudioSource audioSource;

		private AudioManager audioManager;

		public void Init()
		{
			audioManager = Core.Instance.AudioManager;
		}

		public void PlayHurt()
		{
			// With the default of 0.5, roughly half of hurt events produce a line.
			if(Random.value < chanceToPlayHurtAudio)
			{
				audioSource.Stop();
				audioManager.PlaySfxGameplay(collectionID, hurtVO, audioSource, 0f);
			}
		}

		public void PlayDeath()
		{
			if(Random.value < chanceToPlayDeathAudio)
			{
				audioSource.Stop();
				audioManager.PlaySfxGameplay(collectionID, deathVO, audioSource, 0f);
			}
		}

		public void PlayAttack()
		{
			if(Random.value < chanceToPlayAttackAudio)
			{
				audioSource.Stop();
				audioManager.PlaySfxGameplay(collectionID, attacKVO, audioSource, 0f);
			}
		}

		public void PlayBlock()
		{
			if(Random.value < chanceToPlayBlockAudio)
			{
				audioSource.Stop();
				audioManager.PlaySfxGameplay(collectionID, blockVO, audioSource, 0f);
			}
		}

		public void PlayEngage()
		{
			if(Random.value < chanceToPlayEngageAudio)
			{
				audioSource.Stop();
				audioManager.PlaySfxGameplay(collectionID, engageVO, audioSource, 0f);
			}
		}

		public void PlaySpawn()
		{
			if(Random.value < chanceToPlaySpawnAudio)
			{
				audioManager.PlaySfxGameplay(collectionID, spawnVO, audioSource, 0f);
			}
		}
	}
}
