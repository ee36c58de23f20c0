/*
 * Hides the player while active: the GameObject is deactivated on start and reactivated on stop,
 * with normal movement and rotation switched off.
 */
using UnityEngine;

namespace Reptile
{
    public class StandbyAbility : Ability
    {
        public StandbyAbility(Player player) : base(player)
        {
        }

        public override void Init()
        {
            normalMovement = false;
            normalRotation = false;
        }

        public override void OnStartAbility()
        {
            p.gameObject.SetActive(false);
        }

        public override void OnStopAbility()
        {
            p.gameObject.SetActive(true);
        }
    }
}
