/*
 * Configures the particle engine for short-lived smoke: up to 100 particles live half a second,
 * rise with random spin and grow from tiny to several units across.
 */
using System;
using Microsoft.Xna.Framework;
using ParticleEngine;

namespace Beware_of_the_Penguins
{
	class SmokeParticleSystem : ParticleSystem
	{
		protected override void InitializeSettings( ParticleSettings settings )
		{
			settings.TextureName = @"Sprites\Playing\Particles\smoke";

			settings.MaxParticles = 100;

			settings.Duration = TimeSpan.FromSeconds( 0.5f );

			settings.MinHorizontalVelocity = 0;
			settings.MaxHorizontalVelocity = 0;

			settings.MinVerticalVelocity = 5;
			settings.MaxVerticalVelocity = 10;

			// Gravity points along +Y, so it accelerates the puffs upward.
			settings.Gravity = new Vector3( 0, 10, 0 );
			settings.EndVelocity = 0;

			settings.MinRotateSpeed = -5;
			settings.MaxRotateSpeed = 5;

			settings.MinStartSize = 0.1f;
			settings.MaxStartSize = 0.5f;

			settings.MinEndSize = 1;
			settings.MaxEndSize = 5;
		}
	}
}
