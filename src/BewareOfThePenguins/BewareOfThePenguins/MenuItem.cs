/*
 * Holds one menu entry's label, selection flag, target game state and icon position.
 */
using Microsoft.Xna.Framework;

namespace Beware_of_the_Penguins
{
    internal class MenuItem
    {
        public string Name = "";
        public bool Selected;
        public GameStates GameState;

        public Vector2 IconPosition;

        public MenuItem()
        {
        }
    }
}
