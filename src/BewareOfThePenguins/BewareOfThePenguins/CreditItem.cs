/*
 * Holds one line of the credits: its text, screen position and opacity.
 */
using Microsoft.Xna.Framework;

namespace Beware_of_the_Penguins
{
    internal class CreditItem
    {
        public string Text = "";
        public Vector2 Position;
        public float Alpha;
    }
}
