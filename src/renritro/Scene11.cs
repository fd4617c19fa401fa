/*
 * Loads a mesh with its materials and textures and draws three copies of it side by side in a
 * letterboxed viewport, in two passes. The first pass writes only alpha for subset 1, and on the
 * last copy it also draws a large background and a moving "droppy" shape with the shared image.
 * The depth buffer is then cleared, and the second pass draws every subset except the last with
 * all colour channels. Every subset iteration ends by resetting cull, blend, depth and light
 * state, so each subset starts from the same state. InitScene must run before Render, because
 * Render switches to the viewport InitScene builds.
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
	public class Scene11 : pscene
	{
		/// <summary>
		/// Static, so it is shared by all instances and replaced by each new constructor call.
		/// </summary>
		private static Device device =null;
		private Mesh mesh=null;
		private Material[] meshMaterials;
		private Texture[] meshTextures;
		private Viewport oldView, frontView;

		public Scene11(Device device1)
		{
			device = device1;
		}

		public override void PrepareScene(int param)
		{
			ExtendedMaterial[] mtrl=null;
		
			// A repeat PrepareScene frees the old mesh before loading a new one.
			if(mesh!=null) mesh.Dispose();
			// Load the mesh
			using(Stream stream=Assembly.GetExecutingAssembly().GetManifestResourceStream("renritro.Content.scene11.sc11.x"))
			mesh = Mesh.FromStream( stream, MeshFlags.Managed, device, out mtrl);

			// Materials and textures are built only on the first call; later calls keep the first
			// arrays.
			if (meshTextures == null)
			{
				meshTextures = new Texture[mtrl.Length];
				meshMaterials = new Material[mtrl.Length];
				for (int i = 0; i < mtrl.Length; i++)
				{
					meshMaterials[i] = mtrl[i].Material3D;
					// Ambient is set equal to diffuse, so the scene ambient light picks up each
					// material's own colour.
					meshMaterials[i].Ambient = meshMaterials[i].Diffuse;
					System.Diagnostics.Debug.WriteLine("texture "+i+":"+mtrl[i].TextureFilename);
					// A texture name of "_" or null marks a subset without a texture, and that
					// slot stays null. Other names are appended to this scene's resource prefix.
					if( (	mtrl[i].TextureFilename!="_") && (mtrl[i].TextureFilename!=null) )
					{
						System.Diagnostics.Debug.WriteLine("Loading texture");
						using(Stream stream=Assembly.GetExecutingAssembly().GetManifestResourceStream("renritro.Content.scene11."+mtrl[i].TextureFilename))
						meshTextures[i] =TextureLoader.FromStream(device,  stream);
					}
					else
					{
						meshTextures[i] = null;
					}
				}
			}

			// Loads the same embedded image Scene10 uses. It is drawn later as the background and
			// the droppy shape.
			using(Stream stream=Assembly.GetExecutingAssembly().GetManifestResourceStream("renritro.Content.scene10.aeffchen_end.jpg"))
			tex = TextureLoader.FromStream( device,stream);
		}

		public override void InitScene(int param)
		{
			// save current viewport
			oldView = device.Viewport;

			// Create the front view
			frontView = new Viewport();
			frontView.X=0;
			frontView.Y=oldView.Height/10;
			frontView.Width=oldView.Width;
			// The 10% bands are computed with integer division. For example, height 600 gives Y=60
			// and height 480. Height 605 gives Y=60 and height 485.
			frontView.Height=oldView.Height-((oldView.Height/10)*2);
			frontView.MinZ = 0.0f;
			frontView.MaxZ = 1.0f;


			device.RenderState.Ambient = Color.Black;
			device.RenderState.SpecularEnable=false;

			device.Lights[0].Enabled=true;
			device.Lights[0].Position=new Vector3(0,-3-time,0);
			device.Lights[0].Diffuse=Color.LightGray;
			device.Lights[0].Ambient=Color.Gray;
			device.Lights[0].Specular=Color.Black;
			device.Lights[0].Range=100;
			// A point light fades as 1/(0.5 + 0.2·d). At distance 5 that is 1/1.5 ≈ 0.67.
			device.Lights[0].Attenuation0=0.5f;
			device.Lights[0].Attenuation1=0.2f;
			device.Lights[0].Type=LightType.Point;
			device.Lights[0].Update();
		}

		/// <summary>
		/// Rotates the +Z axis by the given yaw, pitch and roll. With all three 0 it returns
		/// (0,0,1).
		/// </summary>
		public static Vector3 CreateDirection(float yaw, float pitch, float roll)
		{
			Vector3 direction = new Vector3(0, 0, 1);
			direction.TransformCoordinate( Matrix.RotationYawPitchRoll(yaw, pitch, roll));
			return direction;
		}

		/// <summary>
		/// Rotates the +Y axis by the same angles, giving the camera's up vector.
		/// </summary>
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

			yaw=0;
			pitch=0;
			roll=0;
			length=6;

			Vector3 center,direction,position,up;
			center = new Vector3(0.0f, 0.0f, -7.0f);
			up = CreateUp(yaw, pitch, roll);
			direction = CreateDirection(yaw, pitch, roll);
			// The camera sits 6 units behind the centre. With all angles 0 it is at (0,0,-13),
			// and the look-at point becomes (0,0,-12), one unit towards +Z.
			position = center + length * -direction;
			direction += position;

			device.Transform.View = Matrix.LookAtLH(position, direction, up);
		}


		public override void Render(int param)
		{
			device.RenderState.CullMode = Cull.CounterClockwise;
			device.RenderState.Lighting=true;
			device.RenderState.ZBufferEnable=true;
			device.Viewport = frontView;

			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0F, 0); // Clear target and z buffer 
			device.RenderState.ZBufferFunction = Compare.Less;

			device.BeginScene();

			SetupMatrices();

		


			Matrix one;
			for(int j=0; j<3; j++)
			{
				// The first pass writes only the alpha channel until the background step switches
				// to RGB.
				device.RenderState.ColorWriteEnable = ColorWriteEnable.Alpha;
				for (int i = 0; i < meshMaterials.Length; i++)
				{					
					
					device.Material = meshMaterials[i];
					device.SetTexture(0, meshTextures[i]);


					// The middle copy (j == 1) turns the other way from its neighbours.
					if(j==1)
						one=Matrix.RotationZ(time);
					else
						one=Matrix.RotationZ(-time);
					// Copies sit at x = -3.7, 0 and 3.7 for j = 0, 1 and 2.
					one*=Matrix.Translation(-3.7f+(j*3.7f),0,0);


					// Subset 1 is the only subset drawn on every copy in this pass. It is drawn
					// with depth writes on, so its depth gates the background below.
					if(i==1)
					{
						
						device.RenderState.ZBufferWriteEnable=true;
						device.RenderState.CullMode = Cull.None;

						device.RenderState.AlphaBlendEnable=true;
						device.Lights[0].Position=new Vector3(0,0,5);
						device.Lights[0].Update();
						// Each written channel becomes source × (1 − destination), and the
						// destination is discarded.
						device.RenderState.SourceBlend=Blend.InvDestinationColor;
						device.RenderState.DestinationBlend=Blend.Zero;
						device.SetTransform(TransformType.World, one);
						mesh.DrawSubset(i);
					}

					if(i==2 && j==2)
					{
						//draw BG "prepare"
						device.RenderState.Lighting=false;
						// The cleared buffer holds 1.0, so the Greater test passes only where an
						// earlier draw stored a depth nearer than the background's. The background
						// therefore shows only at those pixels.
						device.RenderState.ZBufferFunction = Compare.Greater;
						device.RenderState.ColorWriteEnable = ColorWriteEnable.Blue|ColorWriteEnable.Green|ColorWriteEnable.Red;
						// Scaled 40× in x and y, so it covers far more than the visible area.
						one=Matrix.Scaling(40,40,1);
						device.RenderState.ZBufferWriteEnable=false;
						device.SetTexture(0, tex);
						device.SetTransform(TransformType.World,one);
						mesh.DrawSubset(i);

						//draw droppy
						one=Matrix.Translation((float)(-Math.Pow(Math.Sin(time/1.33 + 1),3)*2),(float)Math.Pow(Math.Cos(time/1.33),3),0);
						one*=Matrix.Scaling(4,8,1);
						device.RenderState.ZBufferWriteEnable=true;
						device.SetTexture(0, tex);
						device.SetTransform(TransformType.World, one);
						mesh.DrawSubset(i);
						device.RenderState.Lighting=true;
					}
					
					// Resets state after every subset and moves the light back to a sweep of x =
					// 4·sin(time) at z = -5.
					device.RenderState.CullMode = Cull.CounterClockwise;
					device.RenderState.AlphaBlendEnable=false;
					device.Lights[0].Position=new Vector3((float)Math.Sin(time)*4,0,-5);
					device.Lights[0].Update();
					device.RenderState.ZBufferFunction = Compare.Less;
					device.RenderState.ZBufferEnable=true;
					device.RenderState.ZBufferWriteEnable=true;
				}
			}

			// Clears only depth, so the colour and alpha written so far stay for the second pass.
			device.Clear(ClearFlags.ZBuffer, Color.Black, 1.0F, 0); // clear z buffer 
			
			device.RenderState.ColorWriteEnable = ColorWriteEnable.Red | ColorWriteEnable.Green | ColorWriteEnable.Blue | ColorWriteEnable.Alpha;	// enable all colors 

			for(int j=0; j<3; j++)
			{
				// Stops one short of the material count, so the last subset is not drawn in this
				// pass.
				for (int i = 0; i < meshMaterials.Length-1; i++)
				{					
					
					device.Material = meshMaterials[i];
					device.SetTexture(0, meshTextures[i]);

					if(j==1)
						one=Matrix.RotationZ(time);
					else
						one=Matrix.RotationZ(-time);
					one*=Matrix.Translation(-3.7f+(j*3.7f),0,0);

					if(i==1)
					{
						
						device.RenderState.ZBufferWriteEnable=false;
						device.RenderState.CullMode = Cull.None;

						device.RenderState.AlphaBlendEnable=true;
						device.Lights[0].Position=new Vector3(0,0,5);
						device.Lights[0].Update();
						device.RenderState.SourceBlend=Blend.InvDestinationColor;
						// Gives source × (1 − destination) + destination × (1 − source alpha).
						// With depth writes off, this subset does not hide what is drawn after it.
						device.RenderState.DestinationBlend=Blend.InvSourceAlpha;
					}

					device.SetTransform(TransformType.World, one);
					
					
					
					// Draw the mesh subset
					mesh.DrawSubset(i);
					device.RenderState.CullMode = Cull.CounterClockwise;
					device.RenderState.AlphaBlendEnable=false;
					device.Lights[0].Position=new Vector3((float)Math.Sin(time)*4,0,-5);
					device.Lights[0].Update();
					device.RenderState.ZBufferFunction = Compare.Less;
					device.RenderState.ZBufferEnable=true;
					device.RenderState.ZBufferWriteEnable=true;
				}
			}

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
