using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Beware_of_the_Penguins
{
    /// <summary>
    /// Represents an instance of a 3D sound effect and its emitter
    /// </summary>
    public class Audio3DObject
    {
        /// <summary>
        /// The emitter defining the source of the audio effect
        /// </summary>
        public AudioEmitter Emitter;

        /// <summary>
        /// The currently active instance of the audio effect
        /// </summary>
        public SoundEffectInstance AudioInstance;

        /// <summary>
        /// Creates a new Audio3DObject
        /// </summary>
        /// <param name="soundEffect">The sound effect which will be used as the audio instance</param>
        /// <param name="listener">The audio listener</param>
        /// <param name="emitterWorld">The world of the emitter</param>
        /// <param name="volume">The volume of the audio instance</param>
        public Audio3DObject(SoundEffect soundEffect, AudioListener listener,
            Matrix emitterWorld, float volume)
        {
            AudioInstance = soundEffect.CreateInstance();

            Emitter = new AudioEmitter();
            Emitter.Forward = emitterWorld.Forward;
            Emitter.Position = emitterWorld.Translation;
            Emitter.Up = emitterWorld.Up;

            AudioInstance.Apply3D(listener, Emitter);
            AudioInstance.Volume = volume;
            AudioInstance.Play();
        }

        /// <summary>
        /// Update's the emitter based on the current position and cleans up the
        /// audio instance after the audio effect stops playing
        /// </summary>
        /// <param name="listener">The audio listener</param>
        public void Update(AudioListener listener)
        {
            switch (AudioInstance.State)
            {
                case SoundState.Playing:
                    AudioInstance.Apply3D(listener, Emitter);
                    break;
                case SoundState.Stopped:
                    AudioInstance.Dispose();
                    AudioInstance = null;
                    break;
            }
        }
    }
}
