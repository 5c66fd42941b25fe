// Stand-in for XNA 3.1 Microsoft.Xna.Framework.MathHelper: real math in XNA's conventions.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Carries only a few of XNA's MathHelper members, each with XNA's formula.
    /// </summary>
    public static class MathHelper
    {
        public const float Pi = MathF.PI;
        public const float TwoPi = MathF.PI * 2f;

        public static float ToRadians(float degrees)
        {
            return degrees * (Pi / 180f);
        }

        public static float Clamp(float value, float min, float max)
        {
            value = value > max ? max : value;
            return value < min ? min : value;
        }

        public static float Lerp(float value1, float value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }
    }
}
