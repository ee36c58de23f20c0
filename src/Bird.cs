/*
 * Gives birds their own flight tuning: a faster move-away speed, an upward vertical direction, and
 * a vertical acceleration and speed cap for fleeing.
 */
using UnityEngine;

namespace Reptile{
    public class Bird : StreetLife{
        public override StreetLifeHot InitCustomValues(StreetLifeHot streetLifeHot){
            streetLifeHot.moveAwaySpeed = 7.0f;
            streetLifeHot.verticalAcc = 30.0f;
            streetLifeHot.maxVerticalSpeed = 7.5f;
            streetLifeHot.verticalDir = Vector3.up;

            return streetLifeHot;
        }
    }
}
