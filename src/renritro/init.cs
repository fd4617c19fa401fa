/*
 * Draws textured quads on a Direct3D device passed in at construction: a main picture, and a pair
 * of horizontal border bars. PrepareScene must run first, because it loads both embedded JPG
 * textures and fills the four-vertex buffer that Render and clr both draw. Both drawing methods
 * use the camera from SetupMatrices. clr can keep the existing picture by clearing only depth, and
 * it leaves a zero world scale on the device when it returns.
 */
using System.Drawing;
using System.IO;
using System.Reflection;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace renritro {
    public class Init
    {
        Texture rand;
        /// <summary>
        /// Static, so constructing any Init replaces the device for every instance.
        /// </summary>
        static Device device;
        static Texture texture;
        
        Pool vertexBufferPool = Pool.Default;
        VertexBuffer vb;

		public Init(Device device1) {
            device = device1;
        }

		public void PrepareScene() {

            device.RenderState.CullMode = Cull.None;
            device.RenderState.Lighting = false;
            device.RenderState.ZBufferEnable = false;

            using (Stream stream = Assembly.GetExecutingAssembly().
                                                        GetManifestResourceStream("renritro.Content.init.aeffchen.jpg"))
            texture = TextureLoader.FromStream(device, stream);


            using (Stream stream = Assembly.GetExecutingAssembly().
                                                        GetManifestResourceStream("renritro.Content.init.rand.jpg"))
            rand= TextureLoader.FromStream(device, stream);
            // The buffer has room for exactly the four corners CreateQuad writes. CreateQuad
            // returns the same buffer, so the reassignment keeps vb.
            vb = new VertexBuffer(typeof(CustomVertex.PositionTextured), 4, device, Usage.WriteOnly, CustomVertex.PositionTextured.Format, vertexBufferPool);
            vb = CreateQuad(vb);
        }

		public VertexBuffer CreateQuad(VertexBuffer vb)
        {
            // Corners run bottom-left, top-left, bottom-right, top-right, so a two-triangle strip
            // covers x,y in [-1,1] at z=0. Texture v is 1 at the bottom and 0 at the top, which
            // keeps the image upright.
            CustomVertex.PositionTextured[] pgon = new CustomVertex.PositionTextured[4];
            pgon[0] = new CustomVertex.PositionTextured(-1, -1, 0, 0, 1);
            pgon[1] = new CustomVertex.PositionTextured(-1, 1, 0, 0, 0);      
            pgon[2] = new CustomVertex.PositionTextured(1, -1, 0, 1, 1);      
            pgon[3] = new CustomVertex.PositionTextured(1, 1, 0, 1, 0);      
            GraphicsStream data = vb.Lock(0 , 0, LockFlags.None);
            data.Write(pgon);
            vb.Unlock();
            return vb;
        }

        //fit the rendered image exactly onto the screen
		void SetupMatrices(Device device)
        {
            // The camera is four units from the quad. With a π/4 field of view, the visible
            // half-height there is 4·tan(π/8) ≈ 1.66, and the half-width is ≈ 1.66·1.4 ≈ 2.32.
            device.Transform.View = Matrix.LookAtLH(new Vector3(0, -0, -4), new Vector3(0, -0,0), new Vector3(0,1,0));
            device.Transform.Projection=Matrix.PerspectiveFovLH((float)System.Math.PI / 4,1.4f,
                                                    1.0f, 100f);
        }
		public void Render()
        {
            device.VertexFormat = CustomVertex.PositionTextured.Format;
             device.Clear(ClearFlags.Target|ClearFlags.ZBuffer, Color.White, 1.0f, 0);
            device.BeginScene();

            SetupMatrices(device);

            device.SetTexture(0, texture);

            // Stage 0 multiplies the texture colour by the diffuse colour and disables alpha, so
            // the texture's alpha channel is not used.
            device.TextureState[0].ColorOperation = TextureOperation.Modulate;
            device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
            device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
            device.TextureState[0].AlphaOperation = TextureOperation.Disable;

            // No world matrix is set here, so the quad is placed by whatever world transform the
            // device currently holds.
            device.SetStreamSource(0, vb, 0);
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
            device.EndScene();
            device.Present();            
        }


		public void clr(int i)
        {
            device.RenderState.CullMode = Cull.None;
            device.RenderState.Lighting = false;
            device.RenderState.ZBufferEnable = false;
            device.VertexFormat = CustomVertex.PositionTextured.Format;
            // Zero clears colour and depth to black. Any other value clears only depth, so the
            // bars land on the picture already in the back buffer; Scene7 passes 2.
            if (i == 0) {
                device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0);
            }
            else {
                device.Clear(ClearFlags.ZBuffer, Color.Black, 1.0f, 0);
            }

            device.BeginScene();

            SetupMatrices(device);

            device.SetTexture(0, rand);

            device.TextureState[0].ColorOperation = TextureOperation.Modulate;
            device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
            device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
            device.TextureState[0].AlphaOperation = TextureOperation.Disable;

            // Scale comes before translate: the -1..1 quad becomes 4.8 by 0.24 units, then moves
            // to y 1.37..1.61, near the top of the ≈1.66 visible half-height.
            device.SetTransform(TransformType.World, Matrix.Scaling(2.4f,0.12f,0)*  Matrix.Translation(0,1.49f,0));
            device.SetStreamSource(0, vb, 0);
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);

            // The same strip, mirrored to y -1.61..-1.37.
            device.SetTransform(TransformType.World, Matrix.Scaling(2.4f, 0.12f, 0)*Matrix.Translation(0, -1.49f, 0));
            device.SetStreamSource(0, vb, 0);
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);

            device.EndScene();
            device.Present();            

            // Set after Present, this zero scale collapses later geometry until another world
            // transform is set, as Scene8's InitScene and Scene7's drawing methods do.
            device.SetTransform(TransformType.World, Matrix.Scaling(0, 0, 0));
        }

    }
}
