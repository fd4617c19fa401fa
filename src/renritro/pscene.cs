using Microsoft.DirectX.Direct3D;

namespace renritro
{
	/// <summary>
	/// base class for a scene, timing is relative to the time the scene was 
	/// created.
	/// </summary>
	public class pscene
	{
		public float time = 0;
		public float starttime = 0;
		public Microsoft.DirectX.Direct3D.Texture tex = null;
		
		/// <summary>
		/// All four hooks do nothing by default; scenes override only those they need.
		/// </summary>
		public virtual void PrepareScene(int param){}
		public virtual void InitScene(int param){}
		public virtual void Render(int param){}
		public virtual void Cleanup(int param){}
	}
}
