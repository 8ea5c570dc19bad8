/* Stand-in of the Unity engine: Terrain, TerrainData and SplatPrototype. No height or splat data is
 * loaded: a terrain data keeps its size and splat prototypes, and its alphamap (alphamapResolution
 * square) is all of the first splat layer, as a new terrain is painted. */
namespace UnityEngine
{
	public class SplatPrototype
	{
		public Texture2D texture { get; set; }
	}

	public class TerrainData : Object
	{
		public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
		public SplatPrototype[] splatPrototypes { get; set; } = new SplatPrototype[0];
		public int alphamapResolution { get; set; } = 512;
		public int alphamapWidth { get { return alphamapResolution; } }
		public int alphamapHeight { get { return alphamapResolution; } }
		public int alphamapLayers { get { return splatPrototypes.Length; } }

		/// <summary>Weights [y, x, layer] of the area asked: 1 for the first layer, 0 for the others.</summary>
		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			float[,,] map = new float[height, width, alphamapLayers];
			if (alphamapLayers > 0)
				for (int i = 0; i < height; i++)
					for (int j = 0; j < width; j++)
						map[i, j, 0] = 1f;
			return map;
		}
	}

	public class Terrain : Behaviour
	{
		public TerrainData terrainData { get; set; }

		/// <summary>The first enabled terrain on an active object.</summary>
		public static Terrain activeTerrain
		{
			get {
				foreach (Terrain t in Object.FindObjectsOfType<Terrain>())
					if (t.enabled)
						return t;
				return null;
			}
		}
	}
}
