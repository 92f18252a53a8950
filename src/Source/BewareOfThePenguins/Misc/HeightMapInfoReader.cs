using Microsoft.Xna.Framework.Content;

namespace Beware_of_the_Penguins
{
	/// <summary>
	/// Reader that tells the engine how to read the HeightMapInfo.xnb file.
	/// It will be automatically called by the engine.
	/// </summary>
	public class HeightMapInfoReader : ContentTypeReader < HeightMapInfo >
	{
		protected override HeightMapInfo Read( ContentReader input, HeightMapInfo existingInstance )
		{
			// The order must match the content writer: scale, width, depth, then the samples with
			// y varying fastest.
			var terrainScale = input.ReadSingle();
			var width = input.ReadInt32();
			var depth = input.ReadInt32();
	      
			// Width and depth are sample counts here. HeightMapInfo turns them into world size.
			var heights = new float[ width, depth ];
			for ( var x = 0; x < width; x++ )
			{
				for ( var y = 0; y < depth; y++ )
				{
					heights[ x, y ] = input.ReadSingle();
				}
			}

			// Create a new HeightMapInfo from our heights and terrain scale values.
			return new HeightMapInfo( heights, terrainScale );
		}
	}
}
