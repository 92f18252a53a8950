/*
 * Builds a terrain mesh from an image. Each pixel becomes one vertex, and each square of four
 * neighbouring pixels becomes two triangles. The surface is textured by referencing the image's
 * own source file. The heights are gathered into an array alongside the vertices and returned with
 * the model. Vertices are created row by row with x running fastest, and the triangle indices
 * depend on that order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace Beware_of_the_Penguins
{
	/// <summary>
	/// Turns a height-map image into a terrain model, textured with the image itself. Each pixel's red
	/// channel is a height, from 0 to TerrainBumpiness; the pixels lie TerrainScale apart, centred on the
	/// origin. The model's Tag holds the HeightMapInfo under "HeightMapInfo".
	/// </summary>
	[ContentProcessor( DisplayName = "Height Map - Beware of the Penguins" )]
	public class HeightMapProcessor : ContentProcessor < Texture2DContent, ModelContent >
	{
		public float TerrainScale { get; set; } = 16f;

		public float TerrainBumpiness { get; set; } = 8f;

		public override ModelContent Process( Texture2DContent input, ContentProcessorContext context )
		{
			// Converting first makes the mipmaps hold Color pixels whatever the source format, so
			// the cast and GetPixel(...).R below work.
			input.ConvertBitmapType( typeof( PixelBitmapContent < Color > ) );
			var bitmap = (PixelBitmapContent < Color >)input.Mipmaps[ 0 ];

			var heights = new float[ bitmap.Width, bitmap.Height ];
			var terrain = MeshBuilder.StartMesh( "terrain" );
			var textureCoordinates = terrain.CreateVertexChannel < Vector2 >( VertexChannelNames.TextureCoordinate( 0 ) );

			for ( var y = 0; y < bitmap.Height; y++ )
			{
				for ( var x = 0; x < bitmap.Width; x++ )
				{
					heights[ x, y ] = bitmap.GetPixel( x, y ).R / 255f * TerrainBumpiness;
					// Centring example: with Width 5 and TerrainScale 16, x runs from 0 to 4 and
					// is shifted by 2, so X spans -32 to 32.
					terrain.CreatePosition( ( x - ( bitmap.Width - 1 ) / 2f ) * TerrainScale, heights[ x, y ], ( y - ( bitmap.Height - 1 ) / 2f ) * TerrainScale );
				}
			}

			terrain.SetMaterial( new BasicMaterialContent { Texture = new ExternalReference < TextureContent >( input.Identity.SourceFilename ) } );

			// Both loops stop one short of the edge because each cell also uses its right and
			// lower neighbours; an image one pixel wide or high yields no triangles.
			for ( var y = 0; y < bitmap.Height - 1; y++ )
			{
				for ( var x = 0; x < bitmap.Width - 1; x++ )
				{
					// The six corners form the cell's two triangles, (0,0)-(1,0)-(1,1) and
					// (0,0)-(1,1)-(0,1), which share the diagonal.
					foreach ( var corner in new[] { new Point( 0, 0 ), new Point( 1, 0 ), new Point( 1, 1 ), new Point( 0, 0 ), new Point( 1, 1 ), new Point( 0, 1 ) } )
					{
						// MeshBuilder applies channel data to the next triangle vertex added, so
						// this call must come before AddTriangleVertex; the coordinates span 0 to
						// 1 across the whole grid.
						terrain.SetVertexChannelData( textureCoordinates, new Vector2( x + corner.X, y + corner.Y ) / new Vector2( bitmap.Width - 1, bitmap.Height - 1 ) );
						// The index follows the creation order above: with Width 5, corner (1,1)
						// of cell (2,3) is 3 + 4*5 = 23.
						terrain.AddTriangleVertex( x + corner.X + ( y + corner.Y ) * bitmap.Width );
					}
				}
			}

			var mesh = terrain.FinishMesh();
			MeshHelper.CalculateNormals( mesh, true );

			var model = context.Convert < MeshContent, ModelContent >( mesh, "ModelProcessor" );
			model.Tag = new Dictionary < String, Object > { { "HeightMapInfo", new HeightMapInfoContent( heights, TerrainScale ) } };
			return model;
		}
	}
}
