/*
 * A SpriteBatch whose only addition is BeginFont, which begins alpha-blended, deferred sprite
 * drawing for text.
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
    public class ShaderSpriteBatch : SpriteBatch
    {
        public ShaderSpriteBatch(GraphicsDevice graphicsDevice, ContentManager content)
            : base(graphicsDevice)
        { }

        public void BeginFont()
        {
            // With SaveStateMode.None, device states changed by the batch stay changed after End.
            Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
        }
    }
}
