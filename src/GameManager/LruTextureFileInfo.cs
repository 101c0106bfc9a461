/*
 * Describes a texture file by name and pixel size, with the Unix time it was last used.
 */
namespace GameManager
{
	public struct LruTextureFileInfo
	{
		public string Name; 
		public int Width; 
		public int Height;
		public long LastUsedAt; // Unixtime

		public LruTextureFileInfo(string name, int width, int height, long lastUsedAt = 0)
		{
			Name = name; 
			Width = width; 
			Height = height;
			LastUsedAt = lastUsedAt;
		}
	}
}
