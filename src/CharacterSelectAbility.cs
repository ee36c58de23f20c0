/*
 * Character-select mode for the player. On start it hides the gameplay camera, blocks the phone
 * and asks the world handler to build the selection at the player's current spot. On stop it
 * restores the camera, flushes input and re-allows the phone.
 */
using UnityEngine;


namespace Reptile
{
	public class CharacterSelectAbility : Ability
	{
		internal bool spaceEnough;

		public CharacterSelectAbility(Player player)
			: base(player)
		{
		}


		public override void Init()
		{
			normalMovement = true;
			normalRotation = false;
			targetSpeed = 0f;
			canStartGrind = false;
			canStartWallrun = false;
		}


		public override void OnStartAbility()
		{
			p.PlayAnim(p.characterVisual.bounceAnimHash, false, false, -1f);
			p.cam.gameObject.SetActive(false);
			p.phone.AllowPhone(false, false, false);
			WorldHandler.instance.CreateCharacterSelect(p, p.inCharacterSelectSpot);
			base.OnStartAbility();
		}


		public bool CanStartHere()
		{
			// inCharacterSelectSpot is tested as a condition, so the player must be inside a
			// select spot. Any running encounter also prevents the start.
			return WorldHandler.instance.currentEncounter == null && p.inCharacterSelectSpot;
		}


		public bool CanStartAtWantedLevel()
		{
			return !WantedManager.instance.Wanted;
		}


		public override void OnStopAbility()
		{
			p.cam.gameObject.SetActive(true);
			p.FlushInput();
			p.phone.AllowPhone(true, false, true);
			base.OnStopAbility();
		}

	}

}
