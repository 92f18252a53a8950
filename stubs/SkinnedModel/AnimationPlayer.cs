// Replacement for the SkinnedModel library that the game was built with: plays an animation clip on a
// skeleton and gives the skin transforms that SkinnedEffect.SetBoneTransforms takes.
using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    public class AnimationPlayer
    {
        private readonly SkinningData _skinningData;
        private readonly Matrix[] _boneTransforms;
        private readonly Matrix[] _worldTransforms;
        private readonly Matrix[] _skinTransforms;

        private TimeSpan _currentTime;
        private int _nextKeyframe;

        public AnimationPlayer(SkinningData skinningData)
        {
            _skinningData = skinningData;
            _boneTransforms = new Matrix[skinningData.BindPose.Count];
            _worldTransforms = new Matrix[skinningData.BindPose.Count];
            _skinTransforms = new Matrix[skinningData.BindPose.Count];
        }

        public AnimationClip CurrentClip { get; private set; }

        public void StartClip(AnimationClip clip)
        {
            CurrentClip = clip;
            _currentTime = TimeSpan.Zero;
            _nextKeyframe = 0;
            _skinningData.BindPose.CopyTo(_boneTransforms, 0);
        }

        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            UpdateBoneTransforms(time, relativeToCurrentTime);

            for (var bone = 0; bone < _worldTransforms.Length; bone++)
            {
                var parent = _skinningData.SkeletonHierarchy[bone];
                _worldTransforms[bone] = _boneTransforms[bone] * (parent < 0 ? rootTransform : _worldTransforms[parent]);
                _skinTransforms[bone] = _skinningData.InverseBindPose[bone] * _worldTransforms[bone];
            }
        }

        public void UpdateBoneTransforms(TimeSpan time, bool relativeToCurrentTime)
        {
            if (relativeToCurrentTime)
                time += _currentTime;

            // Here every time, absolute or relative, wraps modulo the clip's duration, and none
            // throws; the SkinnedModel sample wraps only relative times and throws
            // ArgumentOutOfRangeException for an absolute time outside the clip.
            if (CurrentClip.Duration > TimeSpan.Zero)
                time = TimeSpan.FromTicks(time.Ticks % CurrentClip.Duration.Ticks);

            if (time < _currentTime)
                StartClip(CurrentClip);

            _currentTime = time;

            var keyframes = CurrentClip.Keyframes;
            while (_nextKeyframe < keyframes.Count && keyframes[_nextKeyframe].Time <= time)
            {
                _boneTransforms[keyframes[_nextKeyframe].Bone] = keyframes[_nextKeyframe].Transform;
                _nextKeyframe++;
            }
        }

        public Matrix[] GetSkinTransforms()
        {
            return _skinTransforms;
        }
    }
}
