// Stand-in for UnityEngine.Camera: keeps its settings; rendering only marks the target texture as updated.
namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public sealed class Camera : Behaviour
	{
		public bool orthographic { get; set; }
		public float aspect { get; set; } = 1f;
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; }
		public RenderTexture targetTexture { get; set; }

		public void Render()
		{
			if ( targetTexture )
				targetTexture.updateCount++;
		}

		/// <summary>
		/// The shader and tag are ignored, so this does exactly what Render does.
		/// </summary>
		public void RenderWithShader( Shader shader, string replacementTag )
		{
			Render();
		}
	}
}
