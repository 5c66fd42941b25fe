/*
 * Holds an immutable set of six bloom parameters that BloomComponent reads on each Draw. These are
 * the extraction threshold, the Gaussian width for the blur, and the intensity and saturation of
 * the bloom and base images in the combine pass.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ChristTree
{
    public class BloomSettings
    {
        public readonly float BloomThreshold;
        public readonly float BlurAmount;
        public readonly float BloomIntensity;
        public readonly float BaseIntensity;
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        public BloomSettings(float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity,
            float bloomSaturation, float baseSaturation)
        {
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        /// <summary>
        /// The array itself is public and writable. Its only entry (threshold 0.25, blur 4, bloom
        /// intensity 1.25, the rest 1) is BloomComponent's default.
        /// </summary>
        public static BloomSettings[] PresetSettings =
        {
            new BloomSettings(0.25f, 4, 1.25f, 1, 1, 1),
        };
    }
}
