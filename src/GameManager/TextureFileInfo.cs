/*
 * Describes a texture file by name and pixel size, with the Unix time it was last updated.
 */
namespace GameManager
{
	public struct TextureFileInfo
	{
		public string Name; 
		public int Width; 
		public int Height;
		public long UpdatedAt; // Unixtime

		public TextureFileInfo(string name, int width, int height, long updatedAt = 0)
		{
			Name = name; 
			Width = width; 
			Height = height;
			UpdatedAt = updatedAt;
		}
	}
}
