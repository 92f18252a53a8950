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
			var terrainScale = input.ReadSingle();
			var height = input.ReadInt32();
			var width = input.ReadInt32();
	      
			var heights = new float[ height, width ];
			for ( var x = 0; x < height; x++ )
			{
				for ( var y = 0; y < width; y++ )
				{
					heights[ x, y ] = input.ReadSingle();
				}
			}

			// Create a new HeightMapInfo from our heights and terrain scale values.
			return new HeightMapInfo( heights, terrainScale );
		}
	}
}
