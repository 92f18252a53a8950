/*
 * Plain holder of an active flag and starting and current 2D positions.
 */
using Microsoft.Xna.Framework;

namespace Beware_of_the_Penguins
{
	public class Texture2DObject
	{
		public bool Active;
		public Vector2 StartingPosition;
		public Vector2 Position;
	}
}
