/*
 * Holds a fixed nine-color palette with lookup by color, clamped access by index and uniform
 * random picks, so colors can be stored and compared as palette indices.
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
    public class ColorMatch
    {
        private Color[] colorTable;
        private Random rnd = new Random();

        public ColorMatch()
        {
            colorTable = new Color[9];
            colorTable[0] = Color.Red;
            colorTable[1] = new Color(0, 255, 0);
            colorTable[2] = new Color(0, 0, 255);
            colorTable[3] = Color.Orange;
            colorTable[4] = Color.Yellow;
            colorTable[5] = Color.Purple;
            colorTable[6] = Color.Violet;
            colorTable[7] = Color.Silver;
            colorTable[8] = Color.White;
        }

        public int getMaxIndex
        {
            get
            {
                // This is the highest valid index, 8, not the count.
                return colorTable.Length - 1;
            }
        }

        /// <summary>
        /// Linear search by exact color equality; a color outside the palette gives -1.
        /// </summary>
        public int getIndex(Color c)
        {
            for (int i = 0; i < colorTable.Length; i++ )
            {
                if (colorTable[i] == c)
                    return i;
            }

            return -1;
        }

        public Color getColor(int index)
        {
            // Out-of-range indices are clamped instead of throwing: getColor(12) returns White and
            // getColor(-3) returns Red.
            if (index >= getMaxIndex)
                index = getMaxIndex;
            else if (index < 0)
                index = 0;

            return colorTable[index];
        }
        
        public Color getRandomColor()
        {

            // Next with the table length yields 0 to 8, so every entry, including the last, can be
            // chosen.
            return colorTable[rnd.Next(colorTable.Length)];
        }
        
    }
}
