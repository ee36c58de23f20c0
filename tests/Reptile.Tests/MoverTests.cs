/*
 * Builds world objects by hand on new GameObjects after Engine.Reset and runs their update code at
 * a fixed 1/60 s frame, checking positions and states instead of playing a scene. Junk tests give
 * Junk components to a JunkBehaviour and read its moving and non-updating flags by each junk's
 * index in the Init array. The mover test builds a three-point path under a MoveAlongHandler and
 * advances it with Drive. The grind and wallrun tests build nodes and lines and query their
 * geometry; AssertNear compares vectors within a tolerance because motion builds up in float
 * steps.
 */
using Reptile;
using UnityEngine;
using Xunit;

namespace Reptile.Tests
{
    /// <summary>The world's moving parts: junk, path movers, grind and wallrun lines.</summary>
    public class MoverTests
    {
        /// <summary>
        /// One frame at 60 frames per second, the step every update here takes.
        /// </summary>
        private const float Frame = 1f / 60f;

        private static Junk MakeJunk(string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.transform.position = position;
            // Every junk gets a Rigidbody, and the tests set its velocity in place of physics.
            go.AddComponent<Rigidbody>();
            return go.AddComponent<Junk>();
        }

        [Fact]
        public void KickedJunkMovesSettlesAndIsRestoredWhenItsChunkWakes()
        {
            // Each test resets the engine and builds its objects afresh.
            Engine.Reset();
            Junk can = MakeJunk("Can", new Vector3(1f, 0f, 2f));
            Junk box = MakeJunk("Box", new Vector3(-3f, 0f, 0f));
            JunkBehaviour junk = new JunkBehaviour();
            // The array order gives the indices: the can is 0 and the box is 1 in the flag arrays
            // read below.
            junk.Init(new[] { can, box });

            // The player's kick: physics gives the can speed and carries it off.
            can.rigidBody.velocity = new Vector3(6f, 2f, 0f);
            // One update with speed on the can marks it moving; the box has none and stays still.
            JunkBehaviour.JunkUpdate(junk, Frame);
            Assert.True(JunkBehaviour.IsJunkMoving(junk.kickedJunkIndex, 0));
            Assert.False(JunkBehaviour.IsJunkMoving(junk.kickedJunkIndex, 1));

            can.transform.position = new Vector3(7f, 0f, 2f);
            can.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            // A speed of 0.05 counts as settled: the update zeroes the velocity, clears the moving
            // flag and leaves the can where it stopped.
            can.rigidBody.velocity = new Vector3(0.05f, 0f, 0f);
            JunkBehaviour.JunkUpdate(junk, Frame);
            Assert.False(JunkBehaviour.IsJunkMoving(junk.kickedJunkIndex, 0));
            Assert.Equal(Vector3.zero, can.rigidBody.velocity);
            Assert.Equal(new Vector3(7f, 0f, 2f), can.transform.position);

            // Restoring puts every junk back at its position and rotation from Init, here the can
            // to (1,0,2) with identity rotation.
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
            // Marked not to update, the debris turns kinematic, and even a fall speed doesn't make
            // it moving.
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
            // About 630 frames, just over ten seconds of a fall that never settles; afterwards it
            // is back at its Init position and no longer moving.
            for (float t = 0f; t < 10.5f; t += Frame)
            {
                JunkBehaviour.JunkUpdate(junk, Frame);
            }
            Assert.Equal(new Vector3(0f, -1000f, 0f), debris.transform.position);
            Assert.False(JunkBehaviour.IsJunkMoving(junk.kickedJunkIndex, 0));
        }

        [Fact]
        public void AMoverFollowsItsPathPointToPointAndStopsWhileThePlayerBlocksIt()
        {
            Engine.Reset();
            Transform path = new GameObject("Path").transform;
            foreach (Vector3 point in new[] { Vector3.zero, new Vector3(10f, 0f, 0f), new Vector3(10f, 0f, 10f) })
            {
                // Each point is added as a child and then placed, giving the path (0,0,0),
                // (10,0,0), (10,0,10) in child order.
                new GameObject("Point").transform.SetParent(path, false);
                path.GetChild(path.childCount - 1).position = point;
            }
            MoveAlongHandler traffic = new GameObject("Traffic").AddComponent<MoveAlongHandler>();
            traffic.path = path;
            GameObject car = new GameObject("Car");
            // The car is a child of the handler's object, with its own MoveAlongPoints.
            car.transform.SetParent(traffic.transform, false);
            car.AddComponent<Rigidbody>();
            MoveAlongPoints mover = car.AddComponent<MoveAlongPoints>();
            mover.speed = 5f;
            traffic.OnStageInitialized();
            // The player is kept far off at x = 500, so only the layer triggers below make the car
            // stop.
            Vector3 player = new Vector3(500f, 0f, 0f);

            Assert.Equal(Vector3.zero, car.transform.position);
            // At speed 5, one second (60 frames) covers 5 units to (5,0,0); two more seconds cover
            // 10: 5 to the corner, then 5 along z to (10,0,5).
            Drive(traffic, 1f, player);
            AssertNear(new Vector3(5f, 0f, 0f), car.transform.position);
            Drive(traffic, 2f, player);
            AssertNear(new Vector3(10f, 0f, 5f), car.transform.position);

            // The player stands in its way: it brakes to a halt and waits while the contact lasts.
            for (int i = 0; i < 120; i++)
            {
                // A layer-9 contact every frame for two seconds; the car brakes instead of
                // stopping dead, so it ends between z 5 and 6.5.
                mover.TriggerDetectLayer(9);
                traffic.UpdateMovingObject(Frame, player, false);
            }
            Vector3 held = car.transform.position;
            Assert.InRange(held.z, 5f, 6.5f);
            // One last contact, then 0.9 s (54 frames) without one: the car still waits where it
            // was held.
            mover.TriggerDetectLayer(9);
            Drive(traffic, 0.9f, player);
            AssertNear(held, car.transform.position);

            // A second after the last contact it sets off again.
            Drive(traffic, 1f, player);
            Assert.True(car.transform.position.z > held.z + 0.5f);
        }

        private static void Drive(MoveAlongHandler traffic, float seconds, Vector3 player)
        {
            // The frame count is rounded, so 0.9 s gives 54 frames.
            for (int i = 0; i < Mathf.RoundToInt(seconds * 60f); i++)
            {
                traffic.UpdateMovingObject(Frame, player, false);
            }
        }

        private static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
        {
            // The message holds both vectors, so a failure shows how far off the car was.
            Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", was " + actual);
        }

        private static GrindNode Node(Vector3 at)
        {
            GrindNode node = new GameObject("Node").AddComponent<GrindNode>();
            node.transform.position = at;
            return node;
        }

        private static GrindLine Line(Transform rail, GrindNode n0, GrindNode n1)
        {
            GrindLine line = new GameObject("Line").AddComponent<GrindLine>();
            line.transform.SetParent(rail, false);
            line.n0 = n0;
            line.n1 = n1;
            // Each line is added to both its nodes' lists, which GetNextLine and IsEndpoint read
            // at a node.
            n0.grindLines.Add(line);
            n1.grindLines.Add(line);
            return line;
        }

        [Fact]
        public void AGrindLineSnapsAndMeasuresAlongItsHeadingAndHandsOverAtANodeToTheLineThatGoesOnMostStraight()
        {
            Engine.Reset();
            // The lines are children of the object carrying the GrindPath, which is how a line's
            // Path is found.
            Transform rail = new GameObject("Rail").AddComponent<GrindPath>().transform;
            GrindNode a = Node(Vector3.zero), b = Node(new Vector3(10f, 0f, 0f));
            GrindLine first = Line(rail, a, b);
            GrindLine ahead = Line(rail, b, Node(new Vector3(20f, 0f, 0f)));
            GrindLine left = Line(rail, Node(new Vector3(10f, 0f, 10f)), b);

            // Snapping drops the offset off the line: (4,2,3) gives (4,0,0), and a point past b,
            // (15,0,0), is clamped to b.
            Assert.Equal(new Vector3(4f, 0f, 0f), first.SnapPosToLine(new Vector3(4f, 2f, 3f)));
            Assert.Equal(b.position, first.SnapPosToLine(new Vector3(15f, 0f, 0f)));
            // Positions are measured from the node behind the heading: heading right from a, 4/10
            // = 0.4; heading left from b, 10 − 4 = 6 units.
            Assert.Equal(0.4f, first.GetRelativePosOnLine(new Vector3(4f, 0f, 0f), Vector3.right), 4);
            Assert.Equal(6f, first.GetAbsoluteLinePos(new Vector3(4f, 0f, 0f), Vector3.left), 4);
            // Heading toward b, measured from a and not clamped: 12/10 = 1.2.
            Assert.Equal(1.2f, first.GetRelativePosOnLine(new Vector3(12f, 0f, 0f), b), 4);
            Assert.Same(a, first.GetNextNode(Vector3.left));
            Assert.Equal(Vector3.left, first.GetLineDir(a));
            Assert.Same(rail.GetComponent<GrindPath>(), left.Path);

            // At b, heading right picks the straight line on; a heading of (0.2,0,1), mostly along
            // +z, picks the line to (10,0,10).
            Assert.Same(ahead, first.GetNextLine(Vector3.right));
            Assert.Same(left, first.GetNextLine(new Vector3(0.2f, 0f, 1f)));
            Assert.Same(first, left.GetNextLine(Vector3.back));
            // Heading left ends at a, which has only this line, so there is no next line.
            Assert.Null(first.GetNextLine(Vector3.left));
            // a carries one line and so is an endpoint; b carries all three.
            Assert.True(a.IsEndpoint);
            Assert.False(b.IsEndpoint);
        }

        [Fact]
        public void AWallrunLineGivesTheNodeNearerThePosition()
        {
            Engine.Reset();
            WallrunLine wall = new GameObject("Wall").AddComponent<WallrunLine>();
            wall.node0 = new GameObject("Node0").transform;
            wall.node1 = new GameObject("Node1").transform;
            wall.node1.position = new Vector3(0f, 0f, 10f);
            // node0 stays at the origin: (3,5,4) is √50 ≈ 7.07 from it and √70 ≈ 8.37 from node1,
            // so node0; (−3,0,6) is √45 ≈ 6.71 from node0 and 5 from node1, so node1.
            Assert.Same(wall.node0, wall.NearestNode(new Vector3(3f, 5f, 4f)));
            Assert.Same(wall.node1, wall.NearestNode(new Vector3(-3f, 0f, 6f)));
        }
    }
}
