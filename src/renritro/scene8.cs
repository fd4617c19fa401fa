/*
 * Shows one embedded PNG image on a textured quad. PrepareScene makes the vertex buffer and loads
 * the image. InitScene resets culling, lighting, depth and the world transform, and clears to
 * white. Render then clears to black and draws the quad each frame.
 */
using System.Drawing;
using System.IO;
using System.Reflection;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace renritro {
	public class Scene8 : pscene
    {
        /// <summary>
        /// Static, so each construction replaces the device and texture for every Scene8 instance.
        /// </summary>
        static Device device;
        static Texture texture;
        static Pool vertexBufferPool = Pool.Default;
        VertexBuffer logo;
		public Scene8(Device device1) {
            device = device1;
        }

		public override void PrepareScene(int param) {
            logo = new VertexBuffer(typeof(CustomVertex.PositionTextured), 4, device, Usage.WriteOnly, CustomVertex.PositionTextured.Format, vertexBufferPool);
            using (Stream stream = Assembly.GetExecutingAssembly().
                                                        GetManifestResourceStream("renritro.Content.scene8.bild.png"))
            texture = TextureLoader.FromStream(device, stream);
        }


        override public void InitScene(int param){

            device.RenderState.CullMode = Cull.None;
            device.RenderState.Lighting = false;
            device.RenderState.ZBufferEnable = false;
            // Identity world transform, replacing whatever the device held, such as the zero scale
            // Init.clr leaves.
            device.SetTransform(TransformType.World, Matrix.Translation(0f, 0f, 0f));

            device.Clear(ClearFlags.Target|ClearFlags.ZBuffer, Color.White, 1.0f, 0);
        }

		VertexBuffer CreateQuad(VertexBuffer vb) {
            CustomVertex.PositionTextured[] pgon = new CustomVertex.PositionTextured[4];
            // The same upright unit quad as Init's, rewritten into the buffer on every Render
            // call.
            pgon[0] = new CustomVertex.PositionTextured(-1, -1, 0, 0, 1);
            pgon[1] = new CustomVertex.PositionTextured(-1, 1, 0, 0, 0);      
            pgon[2] = new CustomVertex.PositionTextured(1, -1, 0, 1, 1);      
            pgon[3] = new CustomVertex.PositionTextured(1, 1, 0, 1, 0);      

            GraphicsStream data = vb.Lock(0 , 0, LockFlags.None);
            data.Write(pgon);
            vb.Unlock();
            return vb;
        }

		void SetupMatrices(Device device)
        {
            // At distance 2.4 with a π/4 field of view, the visible half-height is 2.4·tan(π/8) ≈
            // 0.99. With aspect 1, the ±1 quad just fills the height.
            device.Transform.View = Matrix.LookAtLH(new Vector3(0, 0,-2.4f), new Vector3(0, 0,0), new Vector3(0,1,0));
            device.Transform.Projection=Matrix.PerspectiveFovLH((float)System.Math.PI / 4,1f,
                                                    1.0f, 100f);
        }
		public override void Render(int param)
        {
            device.Clear(ClearFlags.Target|ClearFlags.ZBuffer, Color.Black, 1.0f, 0);
            device.BeginScene();
            SetupMatrices(device);

            device.SetTexture(0, texture);

            // Texture colour is modulated by diffuse with alpha disabled, so the PNG's
            // transparency is not used.
            device.TextureState[0].ColorOperation = TextureOperation.Modulate;
            device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
            device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
            device.TextureState[0].AlphaOperation = TextureOperation.Disable;


            device.SetStreamSource(0, CreateQuad(logo), 0);
            device.VertexFormat = CustomVertex.PositionTextured.Format;
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
            device.EndScene();
            device.Present();
        }
        /// <summary>
        /// Nothing is released; the buffer and texture from PrepareScene stay alive.
        /// </summary>
        public override void Cleanup(int param) {
        }
    }
}
