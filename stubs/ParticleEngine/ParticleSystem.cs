// Replacement for the ParticleEngine library that the game was built with: a particle system that moves
// its particles on the CPU and draws them as camera-facing textured quads with MonoGame's BasicEffect.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ParticleEngine
{
    public abstract class ParticleSystem
    {
        private class Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public float RotateSpeed;
            public float StartSize;
            public float EndSize;
            public TimeSpan Age;
        }

        private static readonly short[] QuadCorners = { 0, 1, 2, 2, 1, 3 };

        private readonly ParticleSettings _settings = new ParticleSettings();
        private readonly List<Particle> _particles = new List<Particle>();
        private readonly Random _random = new Random();

        private BasicEffect _effect;
        private Matrix _view = Matrix.Identity;
        private Matrix _projection = Matrix.Identity;

        protected abstract void InitializeSettings(ParticleSettings settings);

        private Vector3 GetPosition(Particle particle)
        {
            var age = (float)particle.Age.TotalSeconds;
            var distance = age + (_settings.EndVelocity - 1f) * age * age / (2f * (float)_settings.Duration.TotalSeconds);
            return particle.Position + particle.Velocity * distance + _settings.Gravity * age * age / 2f;
        }

        private float Between(float min, float max)
        {
            return MathHelper.Lerp(min, max, (float)_random.NextDouble());
        }

        public void LoadParticleEffect(GraphicsDevice graphicsDevice, ContentManager content)
        {
            InitializeSettings(_settings);
            _effect = new BasicEffect(graphicsDevice) { TextureEnabled = true, VertexColorEnabled = true, Texture = content.Load<Texture2D>(_settings.TextureName) };
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            _view = view;
            _projection = projection;
        }

        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            if (_particles.Count >= _settings.MaxParticles)
                return;

            var horizontal = Between(_settings.MinHorizontalVelocity, _settings.MaxHorizontalVelocity);
            var angle = _random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontal * (float)Math.Cos(angle);
            velocity.Z += horizontal * (float)Math.Sin(angle);
            velocity.Y += Between(_settings.MinVerticalVelocity, _settings.MaxVerticalVelocity);

            _particles.Add(new Particle
            {
                Position = position,
                Velocity = velocity,
                RotateSpeed = Between(_settings.MinRotateSpeed, _settings.MaxRotateSpeed),
                StartSize = Between(_settings.MinStartSize, _settings.MaxStartSize),
                EndSize = Between(_settings.MinEndSize, _settings.MaxEndSize)
            });
        }

        public void UpdateParticleEffect(GameTime gameTime)
        {
            _particles.RemoveAll(p => (p.Age += gameTime.ElapsedGameTime) >= _settings.Duration);
        }

        public void DrawParticleEffect(GraphicsDevice graphicsDevice, GameTime gameTime)
        {
            if (_particles.Count == 0)
                return;

            var camera = Matrix.Invert(_view);
            var vertices = new VertexPositionColorTexture[_particles.Count * 4];
            var indexes = new short[_particles.Count * 6];

            for (var i = 0; i < _particles.Count; i++)
            {
                var particle = _particles[i];
                var life = (float)(particle.Age.TotalSeconds / _settings.Duration.TotalSeconds);
                var size = MathHelper.Lerp(particle.StartSize, particle.EndSize, life) / 2f;
                var rotation = Matrix.CreateFromAxisAngle(camera.Backward, particle.RotateSpeed * (float)particle.Age.TotalSeconds);
                var right = Vector3.TransformNormal(camera.Right, rotation) * size;
                var up = Vector3.TransformNormal(camera.Up, rotation) * size;
                var color = Color.White * (1f - life);
                var position = GetPosition(particle);

                vertices[i * 4] = new VertexPositionColorTexture(position - right - up, color, new Vector2(0, 1));
                vertices[i * 4 + 1] = new VertexPositionColorTexture(position - right + up, color, new Vector2(0, 0));
                vertices[i * 4 + 2] = new VertexPositionColorTexture(position + right - up, color, new Vector2(1, 1));
                vertices[i * 4 + 3] = new VertexPositionColorTexture(position + right + up, color, new Vector2(1, 0));

                for (var corner = 0; corner < 6; corner++)
                    indexes[i * 6 + corner] = (short)(i * 4 + QuadCorners[corner]);
            }

            graphicsDevice.BlendState = BlendState.NonPremultiplied;
            graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            graphicsDevice.RasterizerState = RasterizerState.CullNone;

            _effect.View = _view;
            _effect.Projection = _projection;

            foreach (var pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indexes, 0, _particles.Count * 2);
            }
        }
    }
}
