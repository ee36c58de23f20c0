/*
 * Pickup that flies out from where it spawns and then homes in on the current player. After 0.6
 * seconds its speed aims for at least 7, or the player's forward speed plus 5, and its direction
 * eases toward the player's capsule center. Collection is forced after 30 seconds. While the
 * player is busy with a sequence, the pickup is hidden and frozen.
 */
using System;
using UnityEngine;

namespace Reptile
{
    public class DynamicRepPickup : DynamicPickup
    {
        private bool off;
        private Vector3 dir;
        private float speed;
        private float targetSpeed;
        private Vector3 velocity;
        private float acc = 5f;
        private Transform tf;

        public void Awake()
        {
            player = WorldHandler.instance.GetCurrentPlayer();
            tf = transform;
            // Forward is weighted 2 against random sideways and vertical parts in [-1, 1], so
            // after normalizing the launch stays within a cone around forward.
            dir = tf.forward * 2f + tf.right * UnityEngine.Random.Range(-1f, 1f) + tf.up * UnityEngine.Random.Range(-1f, 1f);
            dir.Normalize();
            speed = 6f;
            velocity = dir * speed;
            
            if (WorldHandler.instance != null && WorldHandler.instance.SceneObjectsRegister != null)
            {
                AddPickupToSceneObjects();
            }
        }

        public override void UpdatePickup()
        {
            if (off)
            {
                if (!player.IsBusyWithSequence())
                {
                    pickupObject.SetActive(true);
                    off = false;
                }
            }
            else
            {
                if (player.IsBusyWithSequence())
                {
                    pickupObject.SetActive(false);
                    off = true;
                    // Returning early also stops the timer, so time spent in a sequence does not
                    // count toward the 0.6 and 30 second limits.
                    return;
                }
            }

            // targetSpeed starts at 0, so during the first 0.6 seconds the pickup slows at 5 per
            // second, from 6 down to about 3.
            if (speed < targetSpeed)
            {
                speed = Mathf.Min(speed + acc * Core.dt, targetSpeed);
            }
            else if (speed > targetSpeed)
            {
                speed = Mathf.Max(speed - acc * Core.dt, targetSpeed);
            }
            
            velocity = dir * speed;
            transform.position += velocity * Core.dt;
            transform.rotation = Quaternion.LookRotation(dir, Vector3.up);

            timer += Core.dt;
            if (timer > 0.6f)
            {
                targetSpeed = Mathf.Max(7f, player.GetForwardSpeed() + 5f);

                Vector3 targetDir = (player.capsuleCenter - tf.position).normalized;
                // The blend is 10% per frame rather than per second, so how fast the pickup turns
                // depends on frame rate.
                dir = Vector3.Lerp(dir, targetDir, 0.1f);
            }
            if(timer > 30f)
            {
                PickupPickup(player);
            }
        }
    }
}
