/*
 * Draws a mesh in a letterboxed viewport, with subsets 8–11 attached to a point that moves in
 * time, and up to 50 textured quad particles that spawn at that point. Render rescales the
 * inherited time, sets a point light, draws each subset with its own transform and light, and then
 * calls update_particles. It then writes the live particles into a vertex buffer and draws them
 * blended over the mesh. PrepareScene must run first for the mesh, buffer, particle array and
 * texture, and InitScene must run first for the viewport.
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
	public class Scene9 : pscene
	{
		/// <summary>
		/// Static, so all instances use the device from the latest constructor call.
		/// </summary>
		private static Device device=null;
		private Mesh mesh;
		Material[] meshMaterials;
		private Texture[] meshTextures;
		private Texture pTex;
		private Viewport oldView, frontView;

		//For Particle
		private const int MAX_PARTICLES = 50;
		/// <summary>
		/// Caps spawning: update_particles stops once more than 30 × time particles have been
		/// created.
		/// </summary>
		private const int MAXCREATIONRATE = 30;
		/// <summary>
		/// A lifetime is drawn uniformly from [0, 4).
		/// </summary>
		private const int MAXLIFETIME =4;
		/// <summary>
		/// Side length of each particle quad. It also sets the width of the random x velocity.
		/// </summary>
		private const float PSIZE = 0.2f;
		private Random rnd;
		private int created;
		
		/// <summary>
		/// Divides the age-weighted velocity added each update, so the motion stays small.
		/// </summary>
		private const float SPEED = 500.0f;
		private pParticle[] ps;
		private VertexBuffer particles;
		private static Pool vertexBufferPool=Pool.Default;
		private CustomVertex.PositionTextured[] verts;

		struct pParticle
		{
			public Vector3  m_vCurPos;
			public Vector3  m_vCurVel;
			public float    livetime;
			/// <summary>
			/// Zero means the slot has never been spawned. Both update and drawing test for this
			/// value.
			/// </summary>
			public float    creationtime;
		}

		public Scene9(Device device1)
		{
			device = device1;
		}

		public override void PrepareScene(int param)
		{
			ExtendedMaterial[] mtrl=null;
			// On a repeat call, frees the previous mesh, particle buffer and particle texture
			// before creating new ones.
			if(mesh!=null) { mesh.Dispose(); particles.Dispose(); pTex.Dispose(); }
			// Load the mesh
			using(Stream stream=Assembly.GetExecutingAssembly().GetManifestResourceStream("renritro.Content.scene9.sc9.x"))
			mesh = Mesh.FromStream( stream, MeshFlags.Managed, device, out mtrl);

			if (meshTextures == null)
			{
				meshTextures = new Texture[mtrl.Length];
				meshMaterials = new Material[mtrl.Length];
				for (int i = 0; i < mtrl.Length; i++)
				{
					meshMaterials[i] = mtrl[i].Material3D;
					meshMaterials[i].Ambient = meshMaterials[i].Diffuse;
					System.Diagnostics.Debug.WriteLine("texture "+i+":"+mtrl[i].TextureFilename);
					// A texture name of "_" or null means the subset has no texture, and that slot
					// stays null.
					if( (	mtrl[i].TextureFilename!="_") && (mtrl[i].TextureFilename!=null) )
					{
						using(Stream stream=Assembly.GetExecutingAssembly().GetManifestResourceStream("renritro.Content.scene9."+mtrl[i].TextureFilename))
						meshTextures[i] = TextureLoader.FromStream(device, stream);
					}
					else
					{
						meshTextures[i] = null;
					}
				}
			}

			// Four vertices per particle.
			particles = new VertexBuffer(typeof(CustomVertex.PositionTextured), 4*MAX_PARTICLES, device,Usage.WriteOnly,CustomVertex.PositionTextured.Format , vertexBufferPool);
			// A new array is all zero, so every slot reads as never spawned and is filled on the
			// next update.
			ps = new pParticle[MAX_PARTICLES];
		
			rnd = new Random();
			
			using(Stream stream=Assembly.GetExecutingAssembly().GetManifestResourceStream("renritro.Content.scene9.particle.png"))
			pTex= TextureLoader.FromStream( device,stream);
		}

		public override void InitScene(int param)
		{
			device.RenderState.CullMode=Cull.CounterClockwise;
			device.RenderState.Lighting=true;
			device.RenderState.ZBufferEnable=false;

			// save current viewport
			oldView = device.Viewport;

			// Create the front view
			frontView = new Viewport();
			frontView.X=0;
			frontView.Y=oldView.Height/10;
			frontView.MinZ = 0.0f;
			frontView.MaxZ = 1.0f;
			frontView.Width=oldView.Width;
			// For example, height 600 gives Y=60 and height 480, leaving 60-pixel bands above and
			// below.
			frontView.Height=oldView.Height-((oldView.Height/10)*2);

			verts=new CustomVertex.PositionTextured[4*MAX_PARTICLES];
		}
		public static Vector3 CreateDirection(float yaw, float pitch, float roll)
		{
			Vector3 direction = new Vector3(0, 0, 1);
			direction.TransformCoordinate( Matrix.RotationYawPitchRoll(yaw, pitch, roll));
			return direction;
		}

		public static Vector3 CreateUp(float yaw, float pitch, float roll)
		{
			// Y axis is up
			Vector3 up = new Vector3(0, 1, 0);
			up.TransformCoordinate(Matrix.RotationYawPitchRoll(yaw, pitch, roll));
			return up;
		}

		private void SetupMatrices()
		{
			// Setup view matrices.
			device.Transform.Projection = Matrix.PerspectiveFovLH(Geometry.DegreeToRadian(45.0f), 1.3f, 1.0f,  90.0f);

			float yaw, pitch,roll,length;

			yaw=0.4f;
			pitch=0;
			roll=0;
			length=6;

			Vector3 center,direction,position,up;
			float _ztime;
			_ztime=0;
			// The camera holds still until time 5, then moves forward a third of a unit per unit
			// of time. For example, time 11 puts the centre at z = -18.
			if(time>5)
				_ztime=time-5;

			// The centre starts at z = -20, one unit up.
			center = new Vector3(-0.0f, 1.0f, -20.0f+_ztime/3.0f);

			up = CreateUp(yaw, pitch, roll);
			direction = CreateDirection(yaw, pitch, roll);
			// The camera sits 6 units behind the centre along the yaw-0.4 direction, about 2.34
			// back in x and 5.53 in z, and looks one unit along it.
			position = center + length * -direction;
			direction += position;

			device.Transform.View = Matrix.LookAtLH(position, direction, up);
		}
		
		
		/// <summary>
		/// Moves each live particle and respawns any particle that has expired or was never
		/// spawned. The whole method returns early once the creation count passes 30 × time, so the
		/// remaining slots are neither moved nor respawned on that call.
		/// </summary>
		public void update_particles()
		{
			for(int i=0;i<MAX_PARTICLES;i++)
			{
				if(created>MAXCREATIONRATE*time)
					return;

				// The step grows with age. For example, x velocity 0.05 at age 2 adds 0.05 × 2 /
				// 500 = 0.0002 per call.
				ps[i].m_vCurPos+= ps[i].m_vCurVel*((time-ps[i].creationtime)/SPEED);
				if(ps[i].livetime + ps[i].creationtime < time  || ps[i].creationtime==0)
				{
					// This is the same point Render uses for subsets 8–11, so particles appear at
					// that moving part.
					ps[i].m_vCurPos=new Vector3((float)Math.Sin(time/2f)*0.7f-1.5f,(float)Math.Pow( Math.Sin(time/3f),3)*1f+1,(float)Math.Cos(time/2)*5f-20+ time/3f);
					// x velocity lies in [-0.1, 0.1) and y in [-0.1, 0), so particles drift
					// sideways and down.
					ps[i].m_vCurVel=new Vector3((float)rnd.NextDouble()*(PSIZE)-0.1f,(float)rnd.NextDouble()*0.1f-0.1f,0);
					ps[i].livetime=(float)rnd.NextDouble()*MAXLIFETIME;
					// If time is exactly 0 here, the slot still reads as never spawned and is
					// respawned on the next call.
					ps[i].creationtime=time;
					created++;


				}
			}
			
			
			
		}

		public override void Render(int param)
		{
			// Changes the inherited time in place, and everything below uses the new value. For
			// example, 4.0 becomes 4.0 / 1.33 − 0.3 ≈ 2.71.
			time/=1.33f;
			time-=0.3f;
			Matrix one;

			CustomVertex.PositionTextured[] verts;

			device.Viewport = frontView;

			device.Lights[0].Enabled=true;
			device.RenderState.ShadeMode=ShadeMode.Gouraud;
			device.RenderState.SpecularEnable=true;
			device.RenderState.Lighting=true;
			device.RenderState.ZBufferEnable=true;
			device.Lights[0].Diffuse=Color.Gray;
			device.Lights[0].Ambient=Color.Gray;
			device.Lights[0].Specular=Color.Gray;
			device.RenderState.Ambient=Color.Gray;
			device.Lights[0].Range=100;
			device.Lights[0].Attenuation0=0.1f;
			device.Lights[0].Attenuation1=0.9f;
			device.Lights[0].Type=LightType.Point;
			device.Lights[0].Update();

			device.SetTransform(TransformType.World,Matrix.RotationY(0));
			//draw the mesh
			device.Clear (ClearFlags.ZBuffer,Color.Black,1.0f,0);
			device.BeginScene();
			SetupMatrices();
			// Moving anchor for subsets 8–11. It traces x = 0.7·sin(t/2) − 1.5, y = sin³(t/3) + 1
			// and z = 5·cos(t/2) − 20 + t/3.
			one=Matrix.Translation((float)Math.Sin(time/2)*0.7f-1.5f,(float)Math.Pow( Math.Sin(time/3),3)*1f + 1, (float)Math.Cos(time/2)*5-20 + time/3);
			for (int i = 0; i < meshMaterials.Length; i ++)
			{
				device.Material = meshMaterials[i];
				device.SetTexture (0, meshTextures[i]);
				// cos⁴(πt) runs between 0 and 1 once per time unit. Divided by m, each of subsets
				// 8–11 pushes out up to 0.125 along its own axis and back.
				float m=8;
				if(i==8)
				{
					// Subsets 8 and 11 move the light to the anchor. Subsets 9 and 10 set no
					// position, so they keep the last one set, which is subset 8's when it was
					// drawn before them.
					device.SetTransform(TransformType.World,one*Matrix.Translation((float)Math.Pow(Math.Cos(time*(Math.PI)),4)/m,0,0));
					device.Lights[0].Attenuation1=0.3f;
					device.Lights[0].Attenuation0=0.1f;
					device.Lights[0].Position=new Vector3((float)Math.Sin(time/2f)*0.7f-1.5f,(float)Math.Pow( Math.Sin(time/3f),3)*1f+1,(float)Math.Cos(time/2)*5f-20+ time/3f);
				}
				else if(i==9)
				{
					device.SetTransform(TransformType.World,one*Matrix.Translation(0,-(float)Math.Pow(Math.Cos(time*(Math.PI)),4)/m,0));
					device.Lights[0].Attenuation1=0.3f;
					device.Lights[0].Attenuation0=0.1f;
				}
				else if(i==10)
				{
					device.SetTransform(TransformType.World,one*Matrix.Translation(-(float)Math.Pow(Math.Cos(time*(Math.PI)),4)/m,0,0));
					device.Lights[0].Attenuation1=0.3f;
					device.Lights[0].Attenuation0=0.1f;
				}
				else if(i==11)
				{
					device.SetTransform(TransformType.World,one*Matrix.Translation(0,(float)Math.Pow(Math.Cos(time*(Math.PI)),4)/m,0));
					device.Lights[0].Attenuation1=0.3f;
					device.Lights[0].Attenuation0=0.1f;
					device.Lights[0].Position=new Vector3((float)Math.Sin(time/2f)*0.7f-1.5f,(float)Math.Pow( Math.Sin(time/3f),3)*1f+1,(float)Math.Cos(time/2)*5f-20+ time/3f);
				}
				else
				{
					// Every other subset is drawn untransformed, lit by a light sliding along z as
					// 20·cos(t/2) with near-linear falloff 1/(0.0001 + 0.2·d).
					device.Lights[0].Attenuation0=0.0001f;
					device.Lights[0].Attenuation1=0.2f;
					device.SetTransform(TransformType.World,Matrix.Translation(0,0,0));
					device.Lights[0].Position=new Vector3(0,0,(float)Math.Cos(time/2)*20);



				}
				// Applies the light settings for this subset before drawing it.
				device.Lights[0].Update();
			mesh.DrawSubset(i);
			}
			device.SetTransform(TransformType.World,Matrix.Translation(0,0,0));
//partikel
			update_particles();

			System.Drawing.Color _diffuse=Color.White;
			
			Material _mtrl = new Material();
			// Set the RGBA for ambient reflection.
			_mtrl.Ambient= _diffuse;
			// Set the RGBA for diffuse reflection.
			_mtrl.Diffuse=_diffuse;
			device.Material = _mtrl;

			// Particles are drawn unlit and without culling, so either face of a quad shows.
			device.RenderState.Lighting=false;
			device.RenderState.CullMode=Cull.None;
			device.VertexFormat=CustomVertex.PositionTextured.Format;
			
			// Slots that are not live stay zero. Their four corners all sit at the origin, so
			// their strips have no area.
			verts=new CustomVertex.PositionTextured[4*MAX_PARTICLES];
			
			for(int i=0;i<MAX_PARTICLES;i++)
			{
				// Only slots spawned and not yet past creationtime + livetime get a quad.
				if(ps[i].livetime + ps[i].creationtime > time  && ps[i].creationtime!=0)
				{

					// Corners in order: base, +x, +y and +x+y, with matching texture coordinates.
					// In strip order these form two triangles covering a PSIZE square.
					verts[i*4]=new CustomVertex.PositionTextured(ps[i].m_vCurPos,0,0);
					verts[i*4+1]=new CustomVertex.PositionTextured(new Vector3(ps[i].m_vCurPos.X+PSIZE,ps[i].m_vCurPos.Y,ps[i].m_vCurPos.Z),1,0);
					verts[i*4+2]=new CustomVertex.PositionTextured(new Vector3(ps[i].m_vCurPos.X,ps[i].m_vCurPos.Y+PSIZE,ps[i].m_vCurPos.Z),0,1);
					verts[i*4+3]=new CustomVertex.PositionTextured(new Vector3(ps[i].m_vCurPos.X+PSIZE,ps[i].m_vCurPos.Y+PSIZE,ps[i].m_vCurPos.Z),1,1);
				}
			}




			// Size 0 locks the whole buffer. All 200 vertices are rewritten each frame.
			GraphicsStream _g=particles.Lock(0,0,0);
			_g.Write(verts);
			particles.Unlock();

			device.SetStreamSource(0, particles, 0);


			device.SetTransform(TransformType.World,Matrix.RotationY(0));
			// Depth writes are off so particles do not hide each other. The blend gives source ×
			// srcAlpha + destination × srcAlpha.
			device.SetTexture(0, pTex);device.RenderState.ZBufferWriteEnable=false;device.RenderState.AlphaBlendEnable=true;device.RenderState.SourceBlend=Blend.SourceAlpha;device.RenderState.DestinationBlend=Blend.SourceAlpha;
			// draw stars
			for(int i=0;i<MAX_PARTICLES;i++)
			{
				// One draw per particle, starting at its own four vertices, so no strip runs from
				// one quad into the next.
				device.DrawPrimitives(PrimitiveType.TriangleStrip,i*4, 2);
			}		
			// restore render states
			device.RenderState.AlphaBlendEnable=false;
			// Puts back the depth-write and cull states the mesh drawing expects.
			device.RenderState.ZBufferWriteEnable=true;
			device.RenderState.CullMode=Cull.CounterClockwise;

			
			

			device.EndScene();
			device.Present();

			// restore viewport
			device.Viewport = oldView;
		}
	
		public override void Cleanup(int param)
		{
			device.Viewport = oldView;
		}
	}
}
