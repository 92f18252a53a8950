/*
 * Wraps a grid of terrain heights centred on the world origin. It converts world positions into
 * grid cells so it can return heights by bilinear interpolation, and it picks random points on or
 * around the terrain. The constructor works out the world-space size and the minimum corner from
 * the grid dimensions and the scale. IsOnHeightmap guards GetHeight, so sampling stays inside the
 * array.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Beware_of_the_Penguins
{
	public class HeightMapInfo
	{
		public readonly float Depth;
		public readonly float Width;
		public readonly float Scale;

		private readonly float[,] _heights;
		private Vector3 _heightmapPosition;

		readonly Random _random = new Random( DateTime.Now.Millisecond );

		public HeightMapInfo( float[,] heights, float terrainScale )
		{
			if ( heights == null ) throw new ArgumentNullException( "heights" );

			Scale = terrainScale;
			_heights = heights;
            // A grid of N samples spans N-1 cells. For example, 129 columns at scale 4 give a
            // width of 512 world units.
            Width = (heights.GetLength(0) - 1) * terrainScale;
			Depth = ( heights.GetLength( 1 ) - 1 ) * terrainScale;
            // The stored position is the minimum corner, which centres the terrain on the origin.
            // With a width of 512, X starts at -256.
            _heightmapPosition.X = -(heights.GetLength(0) - 1) / 2f * terrainScale;
			_heightmapPosition.Z = -( heights.GetLength( 1 ) - 1 ) / 2f * terrainScale;
		}

		public bool IsOnHeightmap( Vector3 position )
		{
			// The bounds are strict, so a point exactly on the far edge is off the map. That keeps
			// the +1 indices in GetHeight within the array.
			var localPosition = position - _heightmapPosition;

			return ( localPosition.X > 0 &&
			 localPosition.X < Width &&
			 localPosition.Z > 0 &&
			 localPosition.Z < Depth );
		}

		public Vector3 GetRandomPositionOffMap( int maxDist )
		{
			// The upper bound of Random.Next is exclusive, so a maxDist of 0 or 1 gives r = 0. The
			// bound maxDist / 2 uses integer division.
			var r = _random.Next( 0, maxDist );
			var r2 = _random.Next( 0, maxDist / 2 );

			var left = new Vector3( _heightmapPosition.X - r, 0, _random.Next( (int)_heightmapPosition.Z - r2, (int)Depth + r2 ) );
			var right = new Vector3( Width + r, 0, _random.Next( (int)_heightmapPosition.Z - r2, (int)Depth + r2 ) );
			var front = new Vector3( _random.Next( (int)_heightmapPosition.X - r2, (int)Width + r2 ), 0, Depth + r );
			var back = new Vector3( _random.Next( (int)_heightmapPosition.X - r2, (int)Width + r2 ), 0, _heightmapPosition.Z - r );

			// Next(1, 100) yields 1 to 99, and the remainder after dividing by 4 picks one of the
			// four candidate sides.
			var i = _random.Next( 1, 100 ) % 4;

			switch ( i )
			{
				case 0: return front;
				case 1: return back;
				case 2: return right;
				default: return left;
			}

		}
		public Vector3 GetRandomPositionOnMap()
		{
			// Picks integer X and Z inside the terrain's world bounds, with Y left at 0 for the
			// caller to resolve.
			return new Vector3( _random.Next( (int)_heightmapPosition.X, (int)_heightmapPosition.X + (int)Width ), 0, _random.Next( (int)_heightmapPosition.Z, (int)_heightmapPosition.Z + (int)Depth ) );
		}

		public float GetHeight( Vector3 position )
		{
			if ( IsOnHeightmap( position ) )
			{
				var localPos = position - _heightmapPosition;

				// Example: with scale 4 and a local X of 10, the cell is 2 and the fraction within
				// it is 0.5.
				var xCoordinate = (int)( localPos.X / Scale );
				var yCoordinate = (int)( localPos.Z / Scale );

				var xDecimal = ( localPos.X % Scale ) / Scale;
				var yDecimal = ( localPos.Z % Scale ) / Scale;

				// Blends along X on the two neighbouring rows, then blends those results along Z.
				var topHeight = MathHelper.Lerp( _heights[ xCoordinate, yCoordinate ], _heights[ xCoordinate + 1, yCoordinate ], xDecimal );
				var bottomHeight = MathHelper.Lerp( _heights[ xCoordinate, yCoordinate + 1 ], _heights[ xCoordinate + 1, yCoordinate + 1 ], xDecimal );

				return MathHelper.Lerp( topHeight, bottomHeight, yDecimal );
			}

			// Off-map positions get this fixed height rather than a sampled one.
			return -340;
		}
	}
}
