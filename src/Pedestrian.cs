/*
 * Tunes pedestrians with a vertical acceleration of 60 and a vertical speed cap of 10, leaving
 * other fields as passed in.
 */
using UnityEngine;

namespace Reptile{
    public class Pedestrian : StreetLife{
        public override StreetLifeHot InitCustomValues(StreetLifeHot streetLifeHot){
            streetLifeHot.verticalAcc = 60.0f;
            streetLifeHot.maxVerticalSpeed = 10.0f;
            
            return streetLifeHot;
        }
    }
}
