/*
 * A plain helper, not a component, that slides a transform between a reduced and an extended local
 * position; its owner must call Update every frame. Extend and Reduce only reset the timer and set
 * a target. Update lerps toward that target with the timer rising at speed per second, then snaps
 * there through SetFullExtended or SetFullReduced once the timer reaches 1. The child graffiti
 * spot appears only at full extension. The hurtbox switches off when extension begins and back on
 * at full reduction. A positive outDuration retracts a fully extended piece after that many
 * seconds unless its spot is finished.
 */
using UnityEngine;

namespace Reptile
{
    public class Extrusion
    {
        public enum ExtrudeState
        {
            IN,
            OUT
        }

        public float outDuration;

        public GraffitiSpotFinisher gSpot;
        public ExtrudeState targetState;
        public ExtrudeState state = ExtrudeState.OUT;

        /// <summary>
        /// Serves two purposes: lerp progress from 0 to 1 while moving, and seconds spent fully out
        /// while outDuration counts.
        /// </summary>
        private float timer = 0;
        private float speed = 0;

        private Transform tf;
        private GameObject hurtbox;

        private Vector3 reducedPos;
        private Vector3 extendedPos;

        public Extrusion(Transform setTf, Vector3 setExtendedPos, Vector3 setReducedPos, float setSpeed, GameObject setHurtbox = null, float setOutDuration = -1f)
        {
            tf = setTf;
            reducedPos = setReducedPos;
            extendedPos = setExtendedPos;

            // gSpot is used without null checks by Reduce, by the SetFull methods and by Update,
            // including the SetFullReduced call at the end of this constructor.
            gSpot = tf.GetComponentInChildren<GraffitiSpotFinisher>();

            speed = setSpeed;

            hurtbox = setHurtbox;

            outDuration = setOutDuration;

            // Starts fully reduced, whatever position the transform had before.
            SetFullReduced();
        }

        public void Extend()
        {
            timer = 0;
            targetState = ExtrudeState.OUT;
            if (hurtbox)
                hurtbox.SetActive(false);
        }

        public void Reduce()
        {
            timer = 0;
            targetState = ExtrudeState.IN;
            // A finished spot stays visible while retracting. SetFullReduced hides it anyway once
            // the motion completes.
            if (!gSpot.IsFinished())
            {
                gSpot.gameObject.SetActive(false);
            }
        }

        public void SetFullExtended()
        {
            timer = 0;
            state = targetState = ExtrudeState.OUT;
            tf.localPosition = extendedPos;
            gSpot.gameObject.SetActive(true);
        }

        public void SetFullReduced()
        {
            timer = 0;
            state = targetState = ExtrudeState.IN;
            tf.localPosition = reducedPos;
            gSpot.gameObject.SetActive(false);
            if (hurtbox)
                hurtbox.SetActive(true);
        }

        public void Update()
        {
            if (targetState == ExtrudeState.OUT)
            {
                if (state != ExtrudeState.OUT)
                {
                    // Example: a speed of 2 covers the full distance in 0.5 seconds. Vector3.Lerp
                    // clamps the timer, so overshooting 1 lands exactly on extendedPos before the
                    // snap.
                    timer += speed * Core.dt;
                    tf.localPosition = Vector3.Lerp(reducedPos, extendedPos, timer);
                    if (timer >= 1)
                    {
                        SetFullExtended();
                    }
                }
            }
            else
            {
                if (state != ExtrudeState.IN)
                {
                    timer += speed * Core.dt;
                    tf.localPosition = Vector3.Lerp(extendedPos, reducedPos, timer);
                    if (timer >= 1)
                    {
                        SetFullReduced();
                    }
                }
            }

            // SetFullExtended resets the timer, so the same field now counts seconds out. With an
            // outDuration of 3, Reduce fires just over 3 seconds after arrival and resets the
            // timer again for the retraction.
            if (outDuration > 0 && !gSpot.IsFinished())
            {
                if (state == ExtrudeState.OUT && targetState == ExtrudeState.OUT)
                {
                    timer += Core.dt;

                    if (timer > outDuration)
                    {
                        Reduce();
                    }
                }
            }
        }
    }
}
