// Replacement for the SkinnedModel library's content processor: builds a skinned model with SkinnedEffect
// and puts its skeleton and named animations, as a SkinningData, into the built Model's Tag.
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace SkinnedModel
{
    [ContentProcessor(DisplayName = "Skinned Model - SkinnedModel")]
    public class SkinnedModelProcessor : ModelProcessor
    {
        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            var skeleton = MeshHelper.FindSkeleton(input);
            var bones = MeshHelper.FlattenSkeleton(skeleton);
            var names = bones.Select(b => b.Name).ToList();

            // Channels that name no skeleton bone are dropped here; the SkinnedModel sample throws
            // InvalidContentException for them instead.
            var clips = skeleton.Animations.ToDictionary(
                animation => animation.Key,
                animation => new AnimationClip(animation.Value.Duration,
                    animation.Value.Channels
                        .Where(channel => names.Contains(channel.Key))
                        .SelectMany(channel => channel.Value.Select(key => new Keyframe(names.IndexOf(channel.Key), key.Time, key.Transform)))
                        .OrderBy(keyframe => keyframe.Time)
                        .ToList()));

            var model = base.Process(input, context);
            model.Tag = new SkinningData(clips,
                                         bones.Select(b => b.Transform).ToList(),
                                         bones.Select(b => Matrix.Invert(b.AbsoluteTransform)).ToList(),
                                         bones.Select(b => bones.IndexOf(b.Parent as BoneContent)).ToList());
            return model;
        }
    }
}
