/*
 * Checks the rules that the animation player, particle system, height maps and bounding-sphere
 * collision keep. Each test builds small known inputs, drives the real code, and compares the
 * outcome with values worked out by hand. The particle and height-map tests run their work inside
 * the shared game fixture's Do method, because they need its graphics device and content. The
 * other tests use plain objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ParticleEngine;
using SkinnedModel;
using Xunit;

namespace Beware_of_the_Penguins
{
    /// <summary>
    /// The rules the jobs rest on: the penguins' animation player, the particles, and the height maps.
    /// </summary>
    [Collection("Game")]
    public class RulesTests
    {
        /// <summary>
        /// Shared game fixture, injected by xUnit to every test in the "Game" collection.
        /// </summary>
        private readonly GameFixture _game;

        public RulesTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>
        /// Particle settings chosen so that motion can be predicted exactly: min and max vertical
        /// velocity are equal, so no random spread applies, and the lifetime is one second.
        /// </summary>
        private class FallingParticles : ParticleSystem
        {
            protected override void InitializeSettings(ParticleSettings settings)
            {
                settings.TextureName = @"Sprites\Playing\Particles\smoke";
                // Two slots, so the test's third AddParticle call goes past the cap.
                settings.MaxParticles = 2;
                settings.Duration = TimeSpan.FromSeconds(1);
                settings.MinVerticalVelocity = 2;
                settings.MaxVerticalVelocity = 2;
                settings.Gravity = new Vector3(0, -10, 0);
                settings.EndVelocity = 1;
            }
        }

        [Fact]
        public void Animation_player_applies_keyframes_at_their_times_wraps_around_and_skins_by_the_inverse_bind_pose()
        {
            // Bone 1 hangs one unit above its parent, bone 0. The inverse bind pose cancels that
            // offset, so skinning bone 1 gives the same transform as bone 0.
            var bindPose = new List<Matrix> { Matrix.Identity, Matrix.CreateTranslation(0, 1, 0) };
            var inverseBindPose = new List<Matrix> { Matrix.Identity, Matrix.CreateTranslation(0, -1, 0) };
            var clip = new AnimationClip(TimeSpan.FromSeconds(1), new List<Keyframe>
            {
                new Keyframe(0, TimeSpan.Zero, Matrix.Identity),
                new Keyframe(0, TimeSpan.FromSeconds(0.5), Matrix.CreateTranslation(2, 0, 0))
            });
            var player = new AnimationPlayer(new SkinningData(new Dictionary<String, AnimationClip> { { "Walk", clip } }, bindPose, inverseBindPose, new List<Int32> { -1, 0 }));
            var root = Matrix.CreateScale(0.5f);

            player.StartClip(clip);
            // At 0.4 s only the keyframe at 0 has been reached, so bone 0 stays identity and both
            // skin transforms equal root.
            player.Update(TimeSpan.FromSeconds(0.4), true, root);
            Assert.Equal(root, player.GetSkinTransforms()[0]);
            Assert.Equal(root, player.GetSkinTransforms()[1]);

            // The total time is now 0.6 s, past the 0.5 s keyframe. Bone 1's skin is then
            // T(0,-1,0)·T(0,1,0)·T(2,0,0)·root, which is T(2,0,0)·root.
            player.Update(TimeSpan.FromSeconds(0.2), true, root);
            Assert.Equal(Matrix.CreateTranslation(2, 0, 0) * root, player.GetSkinTransforms()[0]);
            Assert.Equal(Matrix.CreateTranslation(2, 0, 0) * root, player.GetSkinTransforms()[1]);

            // The total time of 1.2 s wraps past the 1 s clip to 0.2 s, which brings back the
            // identity keyframe.
            player.Update(TimeSpan.FromSeconds(0.6), true, root);
            Assert.Equal(root, player.GetSkinTransforms()[1]);

            // With false, 7.5 s is taken as an absolute time. The assertion below expects it to
            // land on the 0.5 s keyframe.
            player.UpdateBoneTransforms(TimeSpan.FromSeconds(7.5), false);
            player.Update(TimeSpan.Zero, true, Matrix.Identity);
            Assert.Equal(Matrix.CreateTranslation(2, 0, 0), player.GetSkinTransforms()[0]);
        }

        [Fact]
        public void Particles_follow_velocity_and_gravity_retire_after_their_duration_and_never_pass_the_maximum()
        {
            _game.Do(() =>
            {
                var particles = new FallingParticles();
                particles.LoadParticleEffect(_game.Game.GraphicsDevice, _game.Game.Content);
                // Reads the private live-particle list through reflection, so the test can count
                // particles and retire them.
                var live = GameFixture.Get<IList>(particles, "_particles");
                var position = typeof(ParticleSystem).GetMethod("GetPosition", BindingFlags.Instance | BindingFlags.NonPublic);

                particles.AddParticle(new Vector3(1, 2, 3), new Vector3(4, 0, 0));
                particles.AddParticle(Vector3.Zero, Vector3.Zero);
                // This third add goes past MaxParticles, and the count must stay at 2.
                particles.AddParticle(Vector3.Zero, Vector3.Zero);
                Assert.Equal(2, live.Count);

                particles.UpdateParticleEffect(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)));
                var moved = (Vector3)position.Invoke(particles, new[] { live[0] });
                // x = 1 + 4·0.5 = 3, the start position plus the given velocity times time.
                Assert.Equal(1 + 4 * 0.5f, moved.X, 3);
                // y = 2 + 2·0.5 − 10·0.5²/2 = 1.75, which adds the vertical velocity and half of
                // gravity times the time squared.
                Assert.Equal(2 + 2 * 0.5f - 10 * 0.5f * 0.5f / 2, moved.Y, 3);
                Assert.Equal(3, moved.Z, 3);

                // The elapsed time now totals 1 s, which equals Duration, so every particle must
                // be retired.
                particles.UpdateParticleEffect(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)));
                Assert.Empty(live);
            });
        }

        [Fact]
        public void Height_maps_hold_the_island_above_the_sea_the_sea_reaches_beyond_it_and_a_fractional_scale_reads_to_the_far_edge()
        {
            _game.Do(() =>
            {
                var island = (HeightMapInfo)((Dictionary<String, Object>)_game.Game.Content.Load<Model>(@"Sprites\Playing\MapIslandHeightMap").Tag)["HeightMapInfo"];
                var sea = (HeightMapInfo)((Dictionary<String, Object>)_game.Game.Content.Load<Model>(@"Sprites\Playing\WateHeightmap").Tag)["HeightMapInfo"];

                var spawn = new Vector3(166, 10, -250);
                // The spawn point sits 7 units above the island surface, which means the island's
                // height there is 3.
                Assert.Equal(spawn.Y, island.GetHeight(spawn) + 7, 3);
                foreach (var igloo in new[] { new Vector3(-272, 0, -248), new Vector3(131, 0, -395), new Vector3(377, 0, 115) })
                    Assert.True(island.IsOnHeightmap(igloo));

                Assert.True(sea.GetHeight(spawn) < island.GetHeight(spawn) - 1);
                // The sea map must reach more than 500 units past each side of the island.
                Assert.True(sea.Width > island.Width + 2 * 500);
                // This point lies 10 units past the island's half-width on X, so it falls off the
                // island map.
                var offIsland = new Vector3(island.Width / 2 + 10, 0, 0);
                Assert.False(island.IsOnHeightmap(offIsland));
                Assert.True(island.GetHeight(offIsland) < sea.GetHeight(offIsland));
            });

            // The heights rise by one per row, and the second argument is 1.5. The expected
            // 2.9/1.5, about 1.93, lies between the last two rows, near the far edge.
            var slope = new HeightMapInfo(new Single[,] { { 0, 0, 0 }, { 1, 1, 1 }, { 2, 2, 2 } }, 1.5f);
            Assert.Equal(2.9f / 1.5f, slope.GetHeight(new Vector3(1.4f, 0, 1.4f)), 3);
        }

        [Fact]
        public void Collision_with_several_bounding_spheres_keeps_a_hit_on_an_earlier_sphere()
        {
            var target = new ModelObject();
            target.AddBoundingSphere(1);
            // The test requires that a hit on the first sphere still counts, whatever this later
            // sphere gives.
            target.AddBoundingSphere(1, 10);
            Assert.True(target.CheckCollision(new ModelObject()));
        }
    }
}
