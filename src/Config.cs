/*
 * Holds the fixed screen size and shared static tuning values, and derives safe-area bounds,
 * screen center and the full-screen rectangle from a percentage. The derived fields keep their
 * default values until calcSafeArea runs, so it must be called before any of them are read.
 */
using Microsoft.Xna.Framework;

namespace ChristTree
{
    public class Config
    {
        public enum Sound_Packs
        {
            Silence,
            Default,
        }

        public const int ScreenWidth = 1280;
        public const int ScreenHeight = 720;
        public const bool FullScreen = true;

        public static float AspectRatio;

        public static int ScreenCenterX;
        public static int ScreenCenterY;
        public static Vector2 ScreenCenter;

        public static int SafeAreaLeft;
        public static int SafeAreaTop;
        public static int SafeAreaBottom;
        public static int SafeAreaRight;
        public static int SafeAreaWidth;
        public static int SafeAreaHeight;

        public static Rectangle ScreenRectangle;

        /// <summary>
        /// Takes a whole-number percent, e.g. 10 becomes 0.1, giving borders of 128 and 72: Left
        /// 128, Right 1152, Width 1024, Top 72, Bottom 648, Height 576.
        /// </summary>
        public static void calcSafeArea(float percent)
        {
            percent = percent / 100;

            // With AspectRatio fixed at 1, offsetAdjusted equals percent, so the vertical border
            // uses the same fraction as the horizontal one.
            AspectRatio = 1f;

            var offsetAdjusted = percent / AspectRatio;


            var horizontalBorder = (int)(ScreenWidth * percent);
            var verticalBorder = (int)(ScreenHeight * offsetAdjusted);

            SafeAreaLeft = horizontalBorder;
            SafeAreaRight = ScreenWidth - horizontalBorder;

            SafeAreaTop = verticalBorder;
            SafeAreaBottom = ScreenHeight - verticalBorder;

            SafeAreaWidth = ScreenWidth - (2 * horizontalBorder);
            SafeAreaHeight = ScreenHeight - (2 * verticalBorder);

            // These fixed values equal half of ScreenWidth and ScreenHeight.
            ScreenCenterX = 640;
            ScreenCenterY = 360;
            ScreenCenter = new Vector2(ScreenCenterX, ScreenCenterY);

            ScreenRectangle = new Rectangle(0, 0, ScreenWidth, ScreenHeight);
        }

        public static float MenuSelectedEffectTime = 100;
        public static float MoveDelay = 0.4f;
        public static float StickDeltaMove = 0.5f;
        public static float cursorSecondsVisible = 15;
        public static byte LightPower = 90;
        public static float MenuDelay = 0.65f;
        public static float TrialNew = 180000;
        public static float TrialNewDecorated = 30000;
    }


}
