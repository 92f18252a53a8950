/*
 * Builds a textured rectangle in world space each frame from a centre position, facing direction,
 * up vector and size, as four vertices and six indices to draw as two triangles. Update also turns
 * the quad toward the camera, counts down its lifetime and sets up its BasicEffect with the given
 * texture and camera projection.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Beware_of_the_Penguins
{
	public class QuadObject
	{
		public readonly VertexPositionNormalTexture[] Vertices;
		public readonly short[] Indexes;

		public BasicEffect Effect;

		private Vector3 _upperLeft;
		private Vector3 _lowerLeft;
		private Vector3 _upperRight;
		private Vector3 _lowerRight;

		public Vector3 Position;
		public Vector3 Direction;
		public Vector3 Up;
		public Vector3 Left;

		public float Width;
		public float Height;

		public bool FaceCamera;

		public bool Active;
		public TimeSpan LifeTimer;
		public float Alpha;

		public QuadObject( GraphicsDevice graphicsDevice )
		{
			Vertices = new VertexPositionNormalTexture[ 4 ];
			Indexes = new short[ 6 ];

			Position = Vector3.Zero;
			Direction = Vector3.Forward;

			Height = 100;
			Width = 100;

			Up = Vector3.Up;
			FaceCamera = true;

			Active = false;

			Effect = new BasicEffect( graphicsDevice );
			Alpha = 1.0f;
		}

		public virtual void Update( GameTime gameTime, CameraObject camera, Texture2D texture )
		{
			// With the default Forward direction and Up, this cross product is (1,0,0), the quad's
			// horizontal axis.
			Left = Vector3.Cross( Direction, Up );

			// Position is the centre: Height 100 puts the top edge 50 units up, and the corners
			// sit Width/2 to either side.
			var uppercenter = ( Up * Height / 2f ) + Position;

			_upperLeft = uppercenter + ( Left * Width / 2f );
			_upperRight = uppercenter - ( Left * Width / 2f );

			_lowerLeft = _upperLeft - ( Up * Height );
			_lowerRight = _upperRight - ( Up * Height );

			if ( FaceCamera )
			{
				// The new facing reaches only the vertex normals this frame, because the corners
				// were already built from the previous Direction.
				Direction = camera.Position - Position;
				Direction.Normalize();
			}

			FillVertices();
			LifeTimer -= gameTime.ElapsedGameTime;

			// Once the timer drops below zero the quad deactivates and Alpha returns to 1.
			if ( LifeTimer < TimeSpan.Zero )
			{
				Active = false;
				Alpha = 1f;
			}

			// Default lighting is enabled and then switched off, so the texture draws unlit. World
			// and View are not set here.
			Effect.EnableDefaultLighting();
			Effect.Projection = camera.Projection;
			Effect.Alpha = Alpha;
			Effect.TextureEnabled = true;
			Effect.Texture = texture;
			Effect.LightingEnabled = false;
		}
		private void FillVertices()
		{
			var textureUpperLeft = new Vector2( 0.0f, 0.0f );
			var textureUpperRight = new Vector2( 1.0f, 0.0f );
			var textureLowerLeft = new Vector2( 0.0f, 1.0f );
			var textureLowerRight = new Vector2( 1.0f, 1.0f );

			for ( var i = 0; i < Vertices.Length; i++ )
				Vertices[ i ].Normal = Direction;

			Vertices[ 0 ].Position = _lowerLeft;
			Vertices[ 0 ].TextureCoordinate = textureLowerLeft;

			Vertices[ 1 ].Position = _upperLeft;
			Vertices[ 1 ].TextureCoordinate = textureUpperLeft;

			Vertices[ 2 ].Position = _lowerRight;
			Vertices[ 2 ].TextureCoordinate = textureLowerRight;

			Vertices[ 3 ].Position = _upperRight;
			Vertices[ 3 ].TextureCoordinate = textureUpperRight;

			// Triangles 0-1-2 and 2-1-3 share the diagonal from upper-left to lower-right.
			Indexes[ 0 ] = 0;
			Indexes[ 1 ] = 1;
			Indexes[ 2 ] = 2;
			Indexes[ 3 ] = 2;
			Indexes[ 4 ] = 1;
			Indexes[ 5 ] = 3;
		}
	}
}
