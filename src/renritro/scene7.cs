/*
 * Renders a letterboxed scene in two passes per frame. First the mesh is drawn into a square
 * off-screen texture from a fixed camera. That texture is then shown on a quad, and the mesh is
 * drawn again from a camera orbiting a point that slides along z. PrepareScene loads the mesh,
 * materials, textures and two clamped time ramps. InitScene then makes the render target, the
 * letterbox viewport and the light, and draws the border bars through Init.clr, before Render is
 * called.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace renritro {
	public class Scene7 : pscene
    {
        /// <summary>
        /// Clamped linear ramp from start to end between starttime and endtime; delta is the change
        /// per unit of time.
        /// </summary>
        struct pintp {
            public float starttime, endtime, start, end, delta;
        }
        static Device device;
        int RTSize = 1;
        Vector3 camera = new Vector3(0,0,0);
        Texture rd;
        Pool vertexBufferPool = Pool.Default;
        VertexBuffer spiegel;
        Viewport oldView, frontView;
        Surface s;
        Mesh mesh;
        Init init;
        Material[] meshMaterials;
        RenderToSurface rts;
        Texture[] meshTextures;

        pintp[] ints;
        
        /// <summary>
        /// Doubles RTSize from 1 until it reaches half the shorter viewport side. For 1024×768,
        /// 768/2 = 384, so RTSize ends at 512; a side under 4 leaves it at 1.
        /// </summary>
        public Scene7(Device device1, Init init1) {
            device = device1;
            
            int x;
            if (device.Viewport.Width > device.Viewport.Height) {
                x = device.Viewport.Height;
            } else
                x = device.Viewport.Width;
              
            while (RTSize < x / 2) RTSize *= 2;

            init = init1;
        }

		public override void PrepareScene(int param)
        {
            // On a repeat call, the previous mesh and mirror buffer are released before new ones
            // are made.
            if (mesh != null) { mesh.Dispose(); spiegel.Dispose(); }
            spiegel = new VertexBuffer(typeof(CustomVertex.PositionTextured), 4, device, Usage.WriteOnly, CustomVertex.PositionTextured.Format, vertexBufferPool);
            ExtendedMaterial[] materials = null;
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("renritro.Content.scene7.sc7.x"))
            mesh = Mesh.FromStream(
                stream,
                MeshFlags.Managed, device, out materials);

            // Materials and textures are built only on the first call and kept afterwards, while
            // the mesh is reloaded every time.
            if (meshTextures == null)
            {
              meshTextures = new Texture[materials.Length];
              meshMaterials = new Material[materials.Length];
              for (int i = 0; i < materials.Length; i++)
              {
                meshMaterials[i] = materials[i].Material3D;
                // Ambient copies diffuse, so ambient light tints each subset in its own diffuse
                // colour.
                meshMaterials[i].Ambient = meshMaterials[i].Diffuse;
                // A texture name of "_" or none leaves the subset untextured. Other names are
                // loaded from resources under the scene7 prefix.
                if (materials[i].TextureFilename != "_" && materials[i].TextureFilename != null)
                  using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("renritro.Content.scene7." + materials[i].TextureFilename))
                  meshTextures[i] = TextureLoader.FromStream(device,
                  stream);
                else
                  meshTextures[i] = null;
              }
            }
            // Only two slots are filled. ints[0] drives camera yaw from -0.9 to 0.9 (delta 0.12),
            // and ints[1] drives the orbit centre's z from -10 to 2 (delta 0.8), both over time 0
            // to 15.
            ints = new pintp[4];
            create_interpolation(0, 15f, -0.9f, 0.9f, out ints[0]);
            create_interpolation(0, 15f, -10f, 2f, out ints[1]);
        }

        override public void InitScene(int param){
            // Both are RTSize square, matching the viewport in RenderIntoSurface; the helper
            // carries its own 16-bit depth buffer.
            rd = new Texture(device, RTSize, RTSize, 1, Usage.RenderTarget, Format.X8R8G8B8, Pool.Default);
            rts = new RenderToSurface(device, RTSize, RTSize, Format.X8R8G8B8, true, DepthFormat.D16);

            device.RenderState.Lighting = false;            
            device.RenderState.ZBufferEnable = false;

            // frontView drops the top and bottom tenth. For a height of 768, Y = 76 and Height =
            // 768 − 152 = 616.
            oldView = device.Viewport;

            frontView = new Viewport();
            frontView.X = 0;
            frontView.Y = oldView.Height / 10;
            frontView.Width = oldView.Width-1;
            frontView.Height = oldView.Height - oldView.Height/10*2;
            frontView.MinZ = 0.0f;
            frontView.MaxZ = 1.0f;

            device.RenderState.Ambient=Color.Black;
            device.RenderState.SpecularEnable=false;

            device.Lights[0].Enabled=true;
            // Point light with attenuation 1/(0.5 + 0.2·d). Render moves it every frame, so this
            // position holds only until the first frame.
            device.Lights[0].Position = new Vector3(0, -3-time, 0);
            device.Lights[0].Diffuse = Color.LightGray;
            device.Lights[0].Ambient = Color.Gray;
            device.Lights[0].Specular = Color.Black;
            device.Lights[0].Range=100.0f;
            device.Lights[0].Attenuation0=0.5f;
            device.Lights[0].Attenuation1=0.2f;
            device.Lights[0].Type=LightType.Point;
            device.Lights[0].Update();
            // A non-zero argument makes clr clear only depth, so the bars are drawn over the
            // current picture. clr also turns off lighting and depth and leaves a zero world
            // scale, which the drawing methods replace.
            init.clr(2);            
        }

		VertexBuffer CreateQuad(VertexBuffer vb) {
            CustomVertex.PositionTextured[] pgon = new CustomVertex.PositionTextured[4];
            // Wider than Init's quad (2.4 by 2). The top edge samples v = 0.01 rather than 0, so
            // the top 1% of the render target is not shown.
            pgon[0] = new CustomVertex.PositionTextured(-1.2f, -1, 0, 0, 1);
            pgon[1] = new CustomVertex.PositionTextured(-1.2f, 1, 0, 0, 0.01f);      
            pgon[2] = new CustomVertex.PositionTextured(1.2f, -1, 0, 1, 1);      
            pgon[3] = new CustomVertex.PositionTextured(1.2f, 1, 0, 1, 0.01f);      

            GraphicsStream data = vb.Lock(0 , 0, LockFlags.None);
            data.Write(pgon);
            vb.Unlock();
            return vb;
        }

        //devicetransforms so that the showed picture on the spiegel is trapeziform
		void SetupMatrices_RTS()
        {
            // Aspect 1 matches the square render target; the eye sits at z = 6 looking back toward
            // camera, the origin.
            device.Transform.View = Matrix.LookAtLH(new Vector3(0, 0,6),camera ,new Vector3(0,1,0));
            device.Transform.Projection=Matrix.PerspectiveFovLH((float)System.Math.PI / 4,1f,
                                                    1.0f, 100f);
        }
		void RenderIntoSurface() {
            Viewport vp = new Viewport();
            vp.Width = RTSize;
            vp.Height = RTSize;
            vp.MaxZ = 1.0f;
            vp.MinZ = 0.0f;
            vp.X = 0;
            s = rd.GetSurfaceLevel(0);

            // RenderToSurface redirects drawing to the surface and its depth buffer between
            // BeginScene and EndScene. The surface reference is released right after.
            rts.BeginScene(s, vp);
            SetupMatrices_RTS();
            device.Clear(ClearFlags.ZBuffer | ClearFlags.Target, Color.Black, 1.0f, 0);
            Render_Content();
            rts.EndScene(Filter.None);
            s.Dispose();
            vp.Y = 0;
        }

		void create_interpolation(float starttime, float endtime, float start, float end, out pintp intp) {
            intp.starttime = starttime;
            intp.endtime = endtime;
            intp.start = start;
            intp.end = end;
            // endtime must differ from starttime; equal times give an infinite or NaN delta.
            intp.delta = (end - start) / (endtime - starttime);
        }
		/// <summary>
		/// Returns start before the window and end after it. In between, for example, ints[1] at
		/// time 7.5 gives -10 + 0.8·7.5 = -4.
		/// </summary>
		float get_int(pintp intp, float time) {
            if (time < intp.starttime)
                return intp.start;
            if (time > intp.endtime)
                return intp.end;
            return intp.start + intp.delta * (time - intp.starttime);
        }


		public static Vector3 CreateDirection(float yaw,float pitch,float roll)
        {
            // Rotates +z by the angles; with pitch and roll 0, this is (sin yaw, 0, cos yaw).
            Vector3 direction =new Vector3(0,0,1);
            direction.TransformCoordinate(
                Matrix.RotationYawPitchRoll(yaw,pitch,roll));
            return direction;
        }

		public static Vector3 CreateUp(float yaw,float pitch,float roll)
        {
            Vector3 direction =new Vector3(0,1,0);
            direction.TransformCoordinate(
                Matrix.RotationYawPitchRoll(yaw,pitch,roll));
            return direction;
        }

		void SetupMatrices()
        {
            device.Transform.Projection = Matrix.PerspectiveFovLH(
                (float)System.Math.PI / 4, 1.3f, 1.0f, 90.0f);

            // The camera sits 6 units behind the centre along direction, and the target lies one
            // unit ahead, so it always faces the centre. At time 0, yaw −0.9 gives direction ≈
            // (−0.78, 0, 0.62), centre (0,0,−10) and position ≈ (4.70, 0, −13.73).
            float yaw = get_int(ints[0], time);
            float pitch = 0;
            float roll = 0;
            float radius = 6;
            Vector3 center = new Vector3(0, 0, get_int(ints[1], time));
            Vector3 up = CreateUp(yaw, pitch, roll);
            Vector3 direction = CreateDirection(yaw,pitch,roll);
            Vector3 position = center + radius * -direction;
            Vector3 target = position + direction;
            device.Transform.View = Matrix.LookAtLH(position, target, up);
        }
		public void RenderTexture()
        {
            device.RenderState.Lighting = false;
            
            var white = Color.White;
            var material = new Microsoft.DirectX.Direct3D.Material
                               {Ambient = white, Diffuse = white};
            device.Material = material;

            // Rotation by 0 and scaling by 1 are identities, so the mirror quad simply sits at z =
            // 3.
            var trans = Matrix.Translation(0,0,3f);
            trans *= Matrix.RotationY(0);
            trans *= Matrix.Scaling(1, 1, 1);

            device.SetTransform(TransformType.World, trans);
            device.SetTexture(0, rd);
            device.TextureState[0].ColorOperation = TextureOperation.Modulate;
            device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
            device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
            device.TextureState[0].AlphaOperation = TextureOperation.Disable;

            device.VertexFormat = CustomVertex.PositionTextured.Format;
            // CreateQuad rewrites the mirror buffer every frame before it is bound.
            device.SetStreamSource(0, CreateQuad(spiegel), 0);
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        }

		public void Render_Content()
        {
			Matrix matrix;
            for (int x = 0; x < meshMaterials.Length; x++)
            {                
				device.Material = meshMaterials[x];
                device.SetTexture(0, meshTextures[x]);
                // Subsets 0 and 3 tumble about x and y at π/2 radians per unit of time. Subset 3
                // also blends as src + dst·dstColour with culling off.
                if(x==0 || x==3) {
                     matrix = Matrix.RotationX((float)(System.Math.PI/2*time));
                    matrix *= Matrix.RotationY((float)(System.Math.PI / 2 * time));
                    if (x==3) {
                        device.RenderState.AlphaBlendEnable = true;
                        device.RenderState.CullMode = Cull.None;
                        device.RenderState.SourceBlend      = Blend.One;
                        device.RenderState.DestinationBlend = Blend.DestinationColor;
                    }
                }
                else if(x==1) {
                    matrix = Matrix.Scaling(1.0f, 1.0f, 1);
                }
                else {
                    // Subset 2 and any higher index drop depth writes and blend as src·(1 − dst) +
                    // dst·srcAlpha. They are lit from (0,0,5) and slide along x at 2 units per
                    // time, crossing x = 0 at time 22.5.
                    device.RenderState.ZBufferWriteEnable=false;
                    device.RenderState.AlphaBlendEnable = true;
                    device.Lights[0].Position = new Vector3(0, 0, 5f);
                    device.Lights[0].Update();
                    device.RenderState.SourceBlend      = Blend.InvDestinationColor;
                    device.RenderState.DestinationBlend = Blend.SourceAlpha;
                    matrix = Matrix.Translation(time * 2 - 45, 0, -1.0f);
                    matrix *= Matrix.Scaling(1, 1, 1);
                   
                }
                device.SetTransform(TransformType.World, matrix);
				mesh.DrawSubset(x);
                // States changed above are restored after each subset so they do not carry over to
                // the next one; the light returns to its radius-3 circle in the xz plane.
                device.RenderState.CullMode = Cull.CounterClockwise;
                device.RenderState.AlphaBlendEnable = false;
                //spinning light
                device.Lights[0].Position = new Vector3((float)System.Math.Sin(time)*3, 0, (float)System.Math.Cos(time)*3);
                    device.Lights[0].Update();
                    device.RenderState.ZBufferEnable = true;
                    device.RenderState.ZBufferWriteEnable = true;
            }
        }

		public override void Render(int param)
        {

            device.Lights[0].Position = new Vector3((float)System.Math.Sin(time) * 3, 0, (float)System.Math.Cos(time) * 3);
            device.Lights[0].Update();
            device.RenderState.CullMode = Cull.CounterClockwise;
            device.RenderState.Lighting = true;
            device.RenderState.ZBufferEnable = true;
            // The off-screen pass runs first and outside the device scene, so rd holds this
            // frame's image before RenderTexture samples it.
            RenderIntoSurface();
            device.Viewport = oldView;
            device.BeginScene();
            SetupMatrices();
            // Clear touches only the current viewport, so the rows outside frontView keep the bars
            // drawn by Init.clr.
            device.Viewport = frontView;
            device.RenderState.ZBufferEnable = true;
            device.Clear(ClearFlags.ZBuffer | ClearFlags.Target, Color.Black, 1.0f, 0);
            RenderTexture();
            device.RenderState.CullMode = Cull.CounterClockwise;
            device.RenderState.Lighting = true;
            
            Render_Content();
            
            device.EndScene();
            device.Present();           
            // Restores the full viewport for whatever draws next.
            device.Viewport = oldView;

            

        }
        /// <summary>
        /// The mesh, mirror buffer and mesh textures stay alive here; PrepareScene disposes the
        /// mesh and buffer on its next call.
        /// </summary>
        public override void Cleanup(int param) {
            s.Dispose();
            // InitScene makes both again when the scene starts once more.
            rts.Dispose();
            rd.Dispose();
        }
    }
}
