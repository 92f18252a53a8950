/*
 * Sets up blood splat particles: a sprite texture, at most 200 live particles, a one-second
 * lifetime, and horizontal and vertical speeds drawn between 5 and 8.
 */
using System;
using ParticleEngine;
using Microsoft.Xna.Framework;

namespace Beware_of_the_Penguins
{
    class BloodSplatParticleSystem : ParticleSystem
    {
        #region Methods
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = @"Sprites\Playing\Particles\BloodSplat";

            settings.MaxParticles = 200;

            settings.Duration = TimeSpan.FromSeconds(1);

            settings.MinHorizontalVelocity = 5f;
            settings.MaxHorizontalVelocity = 8f;

            settings.MinVerticalVelocity = 5f;
            settings.MaxVerticalVelocity = 8f;

            // Only the Y component is nonzero, so gravity pulls the splats straight down with no
            // sideways drift.
            settings.Gravity = new Vector3(0.0f, -20f, 0.0f);

            settings.EndVelocity = 0f;

            settings.MinRotateSpeed = -1f;
            settings.MaxRotateSpeed = 1f;

            settings.MinStartSize = 1;
            settings.MaxStartSize = 4;

            settings.MinEndSize = 1;
            settings.MaxEndSize = 4;
        }
        #endregion
    }
}
