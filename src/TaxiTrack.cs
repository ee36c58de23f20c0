/*
 * A Timeline track type that holds TaxiClip clips and binds to an NPC, which TaxiBehaviour looks
 * up when it starts the menu.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Reptile
{
    [TrackColor(0.87f, 0.76f, 0.12f)]
    [TrackClipType(typeof(TaxiClip))]
    [TrackBindingType(typeof(NPC))]
    public class TaxiTrack : TrackAsset {}
}
