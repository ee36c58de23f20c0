using Reptile;
using UnityEngine;
using Xunit;

namespace Reptile.Tests
{
    /// <summary>The world's moving parts: junk, path movers, grind and wallrun lines.</summary>
    public class MoverTests
    {
        private const float Frame = 1f / 60f;

        private static Junk MakeJunk(string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.transform.position = position;
            go.AddComponent<Rigidbody>();
            return go.AddComponent<Junk>();
        }

        [Fact]
        public void KickedJunkMovesSettlesAndIsRestoredWhenItsChunkWakes()
        {
            Engine.Reset();
            Junk can = MakeJunk("Can", new Vector3(1f, 0f, 2f));
            Junk box = MakeJunk("Box", new Vector3(-3f, 0f, 0f));
            JunkBehaviour junk = new JunkBehaviour();
            junk.Init(new[] { can, box });

            // The player's kick: physics gives the can speed and carries it off.
            can.rigidBody.velocity = new Vector3(6f, 2f, 0f);
            JunkBehaviour.JunkUpdate(junk, Frame);
            Assert.True(JunkBehaviour.IsJunkMoving(junk.kickedJunkIndex, 0));
            Assert.False(JunkBehaviour.IsJunkMoving(junk.kickedJunkIndex, 1));

            can.transform.position = new Vector3(7f, 0f, 2f);
            can.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            can.rigidBody.velocity = new Vector3(0.05f, 0f, 0f);
            JunkBehaviour.JunkUpdate(junk, Frame);
            Assert.False(JunkBehaviour.IsJunkMoving(junk.kickedJunkIndex, 0));
            Assert.Equal(Vector3.zero, can.rigidBody.velocity);
            Assert.Equal(new Vector3(7f, 0f, 2f), can.transform.position);

            JunkBehaviour.RestoreAll(junk);
            Assert.Equal(new Vector3(1f, 0f, 2f), can.transform.position);
            Assert.Equal(Quaternion.identity, can.transform.rotation);
            Assert.Equal(new Vector3(-3f, 0f, 0f), box.transform.position);
        }

        [Fact]
        public void ParkedJunkIsLeftAloneUntilPlacedAndJunkThatNeverSettlesComesBack()
        {
            Engine.Reset();
            Junk debris = MakeJunk("Debris", new Vector3(0f, -1000f, 0f));
            JunkBehaviour junk = new JunkBehaviour();
            junk.Init(new[] { debris });
            JunkBehaviour.SetJunkToNotUpdate(junk, debris);
            Assert.True(debris.rigidBody.isKinematic);

            debris.rigidBody.velocity = Vector3.down * 9f;
            JunkBehaviour.JunkUpdate(junk, Frame);
            Assert.False(JunkBehaviour.IsJunkMoving(junk.kickedJunkIndex, 0));

            // Placed (as a spawn does), it is live again.
            debris.Restore();
            Assert.False(JunkBehaviour.IsJunkNonUpdating(junk.nonupdatingJunkIndex, 0));
            Assert.False(debris.rigidBody.isKinematic);

            // Kicked off a ledge it keeps falling; after ten seconds it is put back.
            debris.rigidBody.velocity = Vector3.down * 9f;
            debris.transform.position = new Vector3(0f, -1200f, 0f);
            for (float t = 0f; t < 10.5f; t += Frame)
            {
                JunkBehaviour.JunkUpdate(junk, Frame);
            }
            Assert.Equal(new Vector3(0f, -1000f, 0f), debris.transform.position);
            Assert.False(JunkBehaviour.IsJunkMoving(junk.kickedJunkIndex, 0));
        }
    }
}
