/*
 * Holds a thumbnail's URL and pixel size; ToString formats width, then height, into a pattern
 * fetched by numeric id through GetString.
 */
using vJiGl01UUJfXfNWas3;

namespace Rennonex.Downloader
{
	public class Thumbnail
	{
		public string Url;

		public int Width;

		public int Height;

		public Thumbnail(string url, int width, int height)
		{
			Url = url;
			Width = width;
			Height = height;
		}

		public override string ToString()
		{
			return string.Format((string)GetString(3214), Width, Height);
		}

		internal static object GetString(int id)
		{
			return DyyVDbaRvM1YfIq9il.KX0HrYNeb(id);
		}
	}
}
