/*
 * Builds the animation table for this enemy type by creating an AnimInfo against target for each
 * named state; most of these objects are not kept in a local. Each crossfade entry pairs a state
 * with another state's Animator.StringToHash value and a fade length, so the hashed names must
 * match the other entries' names exactly. base.Init runs before any entry is created.
 */
using UnityEngine;

namespace Reptile
{
    public class PoliceCaptainIreneAnimInfo : EnemyAnimInfos
    {
        public override void Init(EnemyAnimations target)
        {
            base.Init(target);
            

            int stateMove = Animator.StringToHash("move");
            int stateMoveGun = Animator.StringToHash("moveGun");
            int stateGetUp = Animator.StringToHash("getUp");

            AnimInfo move = new AnimInfo(target, "move") { layer = 0 };
            move.crossFades.Add(stateGetUp, 0.2f);

            AnimInfo moveGun = new AnimInfo(target, "moveGun") { layer = 0 };
            moveGun.crossFades.Add(stateGetUp, 0.2f);
            int stateGetHitA = Animator.StringToHash("getHitA");
            int stateGetHitB = Animator.StringToHash("getHitB");
            int stateGetHitFlyBack = Animator.StringToHash("getHitFlyBack");
            int stateGetHitJuggle = Animator.StringToHash("getHitJuggle");
            int stateGetHitLyingDown = Animator.StringToHash("getHitLyingDown");
            int stateLand = Animator.StringToHash("land");
            int stateLieDown = Animator.StringToHash("lieDown");

            // getHitA and getHitB each list the other, both with a 0.2 fade.
            new AnimInfo(target, "getHitA")
            { layer = 0 }.crossFades.Add(stateGetHitB, 0.2f);
            var getHitB = new AnimInfo(target, "getHitB")
            { layer = 0 };
            getHitB.crossFades.Add(stateGetHitA, 0.2f);
            new AnimInfo(target, "getHitJuggle")
            { layer = 0 };
            new AnimInfo(target, "getHitFlyBack")
            { layer = 0 };

            new AnimInfo(target, "getHitLyingDown")
            { layer = 0 };
            new AnimInfo(target, "land")
            { layer = 0 };

            new AnimInfo(target, "lieDown")
            { layer = 0 }.crossFades.Add(stateGetHitLyingDown, 0.2f);

            // getUp carries 0.2 fades for getHitFlyBack and getHitLyingDown.
            var getUpInfo = new AnimInfo(target, "getUp")
            { layer = 0 };
            getUpInfo.crossFades.Add(stateGetHitFlyBack, 0.2f);
            getUpInfo.crossFades.Add(stateGetHitLyingDown, 0.2f);
            // Unlike the entries above, aim sets no layer; it pairs with moveGun over 0.3.
            new AnimInfo(target, "aim").crossFades.Add(stateMoveGun, 0.3f);
            new AnimInfo(target, "shoot");
            new AnimInfo(target, "attackMelee");
            new AnimInfo(target, "attackMeleeHit");

            // These last three are registered by name only, with no layer or crossfades.
            new AnimInfo(target, "moveDirectionX");
            new AnimInfo(target, "moveDirectionY");
            new AnimInfo(target, "aimAngle");
        }
    }
}
