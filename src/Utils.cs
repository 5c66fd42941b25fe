/*
 * Makes dark pixels of a texture see-through by reading its pixels into an array, lowering their
 * alpha and writing them back. Black always turns fully transparent, and a positive threshold also
 * fades other dark pixels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ChristTree {
    class Utils {
        public static void MakeTransparent(ref Texture2D texture) {
            // With a threshold of 0 the fade step is skipped, so only exactly black pixels lose
            // their alpha.
            MakeTransparent(ref texture, 0);
        }
        
        public static float Intensity(Color c) {
            Vector3 v = c.ToVector3();
            // Weighted sum of channels in the 0–1 range; for example, pure green gives 0.699.
            return v.X * 0.219f + v.Y * .699f + v.Z * .087f;
        }

        public static void MakeTransparent(ref Texture2D texture, float intensityThreshold) {
            Color[] colors = new Color[texture.Width * texture.Height];
            texture.GetData(colors);

            for (int i = 0; i < colors.Length; i++) {
                if (colors[i] == Color.Black) {
                    colors[i].A = 0;
                }
                if (intensityThreshold > 0) {
                    var intensity = Intensity(colors[i]);
                    if (intensity < intensityThreshold) {
                        // Alpha grows linearly with intensity: threshold 0.5 and intensity 0.25
                        // gives Lerp 127.5, cast to 127.
                        colors[i].A = (byte)MathHelper.Lerp(0, 255, intensity / intensityThreshold);
                    }
                }
            }
            // Writes the changed array back into the same texture.
            texture.SetData<Color>(colors);
        }
    }
}
