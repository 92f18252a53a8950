/*
 * Carries a terrain's grid of heights and its point spacing out of the content pipeline.
 * HeightMapInfoWriter serializes them as the scale, the two array lengths and then every height,
 * and names the runtime type and reader that load the built data in the game.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace Beware_of_the_Penguins
{
	public class HeightMapInfoContent
	{
		public readonly float TerrainScale;
		public readonly float[,] Heights;

		public HeightMapInfoContent( float[,] heights, float terrainScale )
		{
			Heights = heights;
			TerrainScale = terrainScale;
		}
	}

	/// <summary>
	/// Writes the HeightMapInfo in the order that HeightMapInfoReader reads it.
	/// </summary>
	[ContentTypeWriter]
	public class HeightMapInfoWriter : ContentTypeWriter < HeightMapInfoContent >
	{
		protected override void Write( ContentWriter output, HeightMapInfoContent value )
		{
			output.Write( value.TerrainScale );
			output.Write( value.Heights.GetLength( 0 ) );
			output.Write( value.Heights.GetLength( 1 ) );

			// foreach walks a two-dimensional array with the second index fastest (Heights[0,0],
			// Heights[0,1], …), so the reader must fill its array in that same order.
			foreach ( var height in value.Heights )
			{
				output.Write( height );
			}
		}

		public override string GetRuntimeType( TargetPlatform targetPlatform )
		{
			return "Beware_of_the_Penguins.HeightMapInfo, BewareOfThePenguins";
		}

		public override string GetRuntimeReader( TargetPlatform targetPlatform )
		{
			return "Beware_of_the_Penguins.HeightMapInfoReader, BewareOfThePenguins";
		}
	}
}
