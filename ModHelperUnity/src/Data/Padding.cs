/*
 * Holds four integer edge insets, converts them to a Unity RectOffset and prints them for logging.
 */
using UnityEngine;

namespace ModHelperUnity.Data
{
    public class Padding
    {
        public int left, right, top, bottom;

        /// <summary>
        /// All four edges start at zero, so object initializers can set only the ones they need.
        /// </summary>
        public Padding() { }

        public Padding(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public RectOffset GetRect() => new RectOffset(left, right, top, bottom);
        public override string ToString() => $"left: {left}, right: {right}, top: {top}, bottom: {bottom}";
    }
}
