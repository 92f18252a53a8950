// Replacement for the ParticleEngine library that the game was built with: the settings of a particle system.
using System;
using Microsoft.Xna.Framework;

namespace ParticleEngine
{
    public class ParticleSettings
    {
        public string TextureName;

        public int MaxParticles;

        public TimeSpan Duration;

        public float MinHorizontalVelocity;
        public float MaxHorizontalVelocity;

        public float MinVerticalVelocity;
        public float MaxVerticalVelocity;

        public Vector3 Gravity;

        public float EndVelocity;

        public float MinRotateSpeed;
        public float MaxRotateSpeed;

        public float MinStartSize;
        public float MaxStartSize;

        public float MinEndSize;
        public float MaxEndSize;
    }
}
