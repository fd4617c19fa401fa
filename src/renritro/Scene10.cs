/*
 * Draws one textured square that fills the view on a white background. PrepareScene creates a
 * four-vertex buffer and loads an embedded image into the inherited tex. InitScene turns off
 * culling, lighting and depth testing. Render refills the buffer, sets the camera and texture
 * stage, draws the square and presents. Render sets none of the states InitScene sets, so
 * InitScene must run before it.
 */
using System;
using System.Drawing;
using System.Windows.Forms; 
using Microsoft.DirectX; 
using Microsoft.DirectX.Direct3D;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace renritro
{
	public class Scene10 : pscene
	{
		/// <summary>
		/// Static, so every Scene10 uses the device passed to the most recently constructed one.
		/// </summary>
		private static Device device =null;
		private static int Progress;
		private VertexBuffer logo;
		private static Pool vertexBufferPool=Pool.Default;

		public Scene10(Device device1)
		{
			device = device1;
		}

		public override void PrepareScene(int param)
		{
			logo = new VertexBuffer(typeof(CustomVertex.PositionTextured), 4, device,
				Usage.WriteOnly,CustomVertex.PositionTextured.Format , vertexBufferPool);
			
			using(Stream stream=Assembly.GetExecutingAssembly().GetManifestResourceStream("renritro.Content.scene10.aeffchen_end.jpg"))
			tex = TextureLoader.FromStream( device,stream);
		}

		public override void InitScene(int param)
		{
			device.RenderState.CullMode=Cull.None;
			device.RenderState.Lighting=false;
			device.RenderState.ZBufferEnable=false;
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.White, 1.0F, 0); // Clear target and z buffer 

		}
		private VertexBuffer CreateQuad(VertexBuffer vb)
		{
			CustomVertex.PositionTextured[] verts = new CustomVertex.PositionTextured[4];

			// Fill the vertices
			verts[0] = new CustomVertex.PositionTextured(-1,-1,0,0,1);
			// The square spans -1..1 in x and y at z=0, and v is 1 at the bottom so the image
			// stays upright. In strip order these four corners form two triangles covering it, and
			// culling is off, so their winding does not matter.
			verts[1] = new CustomVertex.PositionTextured(-1,1,0,0,0);
			verts[2] = new CustomVertex.PositionTextured(1,-1,0,1,1);
			verts[3] = new CustomVertex.PositionTextured(1,1,0,1,0);

			GraphicsStream mem = vb.Lock(0, 0, 0);
			
			// Write them into the buffer
			mem.Write(verts);
			vb.Unlock();

			return vb;
		}

		private void SetupMatrices(Device device)
		{
			// View
			device.Transform.View = Matrix.LookAtLH( new Vector3( 0, 0, -2.4f ), new Vector3( 0, 0, 0 ), new Vector3( 0, 1, 0 ) );
			
			// Setup view matrices.
			device.Transform.Projection = Matrix.PerspectiveFovLH(Geometry.DegreeToRadian(45.0f),
				1.0f, 
				1.0f,  
				100.0f);

		}

		public override void Render(int param)
		{
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.White, 1.0F, 0); // Clear target and z buffer 
			device.BeginScene();


			SetupMatrices(device);


			// world matrix

			device.SetTransform(TransformType.World,Matrix.Translation(0,0,0));

			device.SetTexture(0, tex);
			// Colour is the diffuse and the texel mixed by the texture's alpha, and alpha comes
			// from the diffuse.
			device.TextureState[0].ColorOperation = TextureOperation.BlendTextureAlpha;
			device.TextureState[0].ColorArgument1 = TextureArgument.Diffuse;
			device.TextureState[0].ColorArgument2 = TextureArgument.TextureColor;
			device.TextureState[0].AlphaOperation = TextureOperation.SelectArg1;

			device.SetStreamSource(0, CreateQuad(logo), 0);
			device.VertexFormat = CustomVertex.PositionTextured.Format;
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
			device.EndScene();
			device.Present();

			


			Progress++;
		}
	}
}
