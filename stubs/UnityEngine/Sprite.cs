// Stand-in for UnityEngine.Sprite: a rectangle of a texture.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		private Sprite()
		{
		}

		public Texture2D texture { get; private set; }
		public Vector2 pivot { get; private set; }

		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot )
		{
			return new Sprite { texture = texture, pivot = pivot, name = texture ? texture.name : "" };
		}
	}
}
