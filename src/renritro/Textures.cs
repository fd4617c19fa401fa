/*
 * Runs a full-screen Direct3D demo on Windows CE, timed by a music module played through FMOD.
 * InitializeGraphics sets the screen orientation and creates the device with a back buffer sized
 * from the display mode. It then draws loading frames through Init, opens the music, builds the
 * scene timeline and starts both at the module's current playback time. OnPaint then advances the
 * timeline every frame from that time in seconds and repaints itself until the scene manager
 * reports it inactive; any key press also quits. take_screenshot saves the back buffer as a 16-bit
 * PNG named after the music time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace renritro
{
public class Textures : Form
{    
    Device device;
	FMOD fmod;
	/// <summary>
	/// Music time in seconds at the moment of the last screenshot, used to build that screenshot's
	/// file name.
	/// </summary>
	float mtime; 
	Init init;
	
	public pscenemgr demo;
	FMUSIC_Module module;
	
	public Textures()
	{		
		Text = ".:roller,die:.";
		MinimizeBox = false;
	}
	
	void LoadMusic()
	{
		Cursor.Current = Cursors.Default;
		Cursor.Hide();
		fmod=new FMOD();
		module=new FMUSIC_Module();
		
		module.OpenStream();
	}
	
	public void show_loading()
	{
		Cursor.Current = Cursors.Default;
		Cursor.Hide();
		init.Render();
	}
	
	public void create_demo_script()
	{				
		// Maps labels to the values returned when entries are added, which are later used as
		// indexes into demo.timeline; only the scene4, scene10 and scene11 entries are read back.
		System.Collections.Hashtable names=new System.Collections.Hashtable();
		
		demo=new pscenemgr(15,204f);
					   
		// Each show_loading call between scene constructions renders another loading frame while
		// the scenes are being built.
		show_loading();

		names["scene1"]=demo.add_scene(new Scene1(device,init),0,21.3f,0);
  		
		show_loading();
		
		names["scene2"]=demo.add_scene_r(new Scene2(device),21.3f,21.2f,0);
		
		show_loading();
				
		names["scene3"]=demo.add_scene_r(new Scene3(device),21.2f,21.5,0);
		
		show_loading();
		
		names["scene4"]=demo.add_scene_r(new Scene4(device),21.5,1,0);

		show_loading();
		
		names["scene5"]=demo.add_scene_r(new Scene5(device),1,20.3f,0);
		
		
		show_loading();
		
		// Adds another timeline entry for the scene already registered as scene4 instead of
		// constructing a new scene object.
		names["scene6_1"]=demo.add_timeline_entry_r((int)names["scene4"],20.3f,1,1);
		
		show_loading();
		
		names["scene9"]=demo.add_scene_r(new Scene9(device),1,20.3f,0);
		
		show_loading();
		
        names["scene8"]=demo.add_scene_r(new Scene8(device),20.3f,5.0,0);
		
		show_loading();
			
		names["scene6_1"]=demo.add_timeline_entry_r((int)names["scene4"],5.0,1,3);
		
		show_loading();
		
		names["scene7"]=demo.add_scene_r(new Scene7(device,init),1,36.5,0);
		
		show_loading();
		
		names["scene7_1"]=demo.add_timeline_entry_r((int)names["scene4"],36.5,1,1);
			
		show_loading();
		
		names["scene6"]=demo.add_scene_r(new Scene6(device),1,36.4,0);
		
		show_loading();
			
		names["scene10_1"]=demo.add_timeline_entry_r((int)names["scene4"],36.4,1,1);
		
		show_loading();
		
		names["scene11"]=demo.add_scene_r(new Scene11(device),1,9.7,0);
		
		show_loading();
		
		names["scene10"]=demo.add_scene_r(new Scene10(device),9.7,5.0,0);
		
		// Gives the Scene11 element the same tex object as the Scene10 element, reaching each
		// through its timeline entry's nr index into demo.elements; if either element is not a
		// pscene, the as cast yields null and the access throws.
		show_loading();
		
		(demo.elements[demo.timeline
		              [(int)names["scene11"]].nr] as pscene)
					 .tex=(demo.elements[demo.timeline
		              [(int)names["scene10"]].nr] as pscene).tex;
	}
 	
	public bool InitializeGraphics(int rot, int size)
	{
		try
		{
			
			// rotate becomes 1 when the orientation actually has to change, and then the display
			// mode's width and height are swapped for the back buffer.
			int rotate=0;
			
			if(rot==1)
			{
				if(SystemSettings.ScreenOrientation!=ScreenOrientation.Angle90)
				{
					rotate=1;	
				}
				
				SystemSettings.ScreenOrientation=ScreenOrientation.Angle90;
			}else
			{
				if(SystemSettings.ScreenOrientation!=ScreenOrientation.Angle0)
				{
					rotate=1;
				}else
				{
					rotate=0;
				}
				SystemSettings.ScreenOrientation=ScreenOrientation.Angle0;
			}
 			
			PresentParameters presentParams = new PresentParameters();	    
       	    presentParams.Windowed = false;
 		    
            presentParams.BackBufferCount = 0;
            presentParams.BackBufferFormat = Format.Unknown;
			
			AdapterInformation adapterInfo=Manager.Adapters[0];
			
			if(rotate==0)
			{
		    	// size divides the resolution with integer division. For example, a 240x320 mode
		    	// with size 2 and rotate 1 gives a back buffer 160 wide and 120 high.
		    	presentParams.BackBufferHeight = (adapterInfo.CurrentDisplayMode.Height)/size;
            	presentParams.BackBufferWidth = (adapterInfo.CurrentDisplayMode.Width)/size;
			}else
			{
		    	presentParams.BackBufferHeight = (adapterInfo.CurrentDisplayMode.Width)/size;
            	presentParams.BackBufferWidth = (adapterInfo.CurrentDisplayMode.Height)/size;				
			}
	        presentParams.SwapEffect = SwapEffect.Discard; 
            presentParams.FullScreenPresentationInterval = PresentInterval.Immediate;
            presentParams.EnableAutoDepthStencil = true;      
			presentParams.MultiSample=MultiSampleType.None;     
            presentParams.AutoDepthStencilFormat = DepthFormat.D16;
            
			device = new Device(0, DeviceType.Default,
                this, CreateFlags.None, presentParams);

			Cursor.Current = Cursors.Default;
			Cursor.Hide();
			init=new Init(device);
			
			init.PrepareScene();
			
			show_loading();		
			LoadMusic();
			show_loading();
		 	create_demo_script();
			fmod.Music_Play(module);
			// FMUSIC_GetTime gives milliseconds and the timeline works in seconds, so 1500 becomes
			// 1.5.
			demo.start(fmod.FMUSIC_GetTime(module)/1000.0f);
 		}
        catch (DirectXException)
        {
            return false;
        }
		
        return true;
    }
	
	public void take_screenshot()
	{
		Surface backbuffer=device.GetBackBuffer(0,BackBufferType.Mono);
		mtime=fmod.FMUSIC_GetTime(module)/1000.0f;
 
 		// The copy is taken from the viewport area only, so the image matches the viewport size.
 		Surface onscreen=device.CreateImageSurface(device.Viewport.Width,device.Viewport.Height,
		backbuffer.Description.Format);
 		device.CopyRects(backbuffer,new Rectangle(device.Viewport.X
  	,device.Viewport.Y,device.Viewport.Width,device.Viewport.Height)
	,onscreen,new Point(0,0));  
 		backbuffer.Dispose();
		
		int pitch;
		GraphicsStream img=onscreen.LockRectangle(new Rectangle(0
  	,0,device.Viewport.Width,device.Viewport.Height)
	,LockFlags.ReadOnly,out pitch);
		
		
		Bitmap output=new Bitmap((device.Viewport.Width),
                            device.Viewport.Height,
                            System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
      
 		System.Drawing.Imaging.BitmapData lockedbm=output.LockBits(
            new Rectangle(0,0,output.Width,device.Viewport.Height),
            System.Drawing.Imaging.ImageLockMode.WriteOnly,
            System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
        
 
      byte[] data = new byte[img.Length];
      img.Read(data, 0, data.Length);
      img.Close();
      img.Dispose();
 
      onscreen.UnlockRectangle();
      onscreen.Dispose();
 
      IntPtr pointer = lockedbm.Scan0;
      // At 16 bits per pixel the copy is width*height*2 bytes, for example 240x320 gives 153600.
      // The data is written contiguously from Scan0.
      int imageSize = output.Width * output.Height * 2;
      System.Runtime.InteropServices.Marshal.Copy(data, 0, pointer, imageSize);
      output.UnlockBits(lockedbm);
      // The file name is the music time in seconds, so shots taken at different times get
      // different names.
      output.Save(@"\SD-MMCard\out\out"+Convert.ToString(mtime)+".png",System.Drawing.Imaging.ImageFormat.Png);
      output.Dispose();
	}
		
	protected override void OnPaint(PaintEventArgs e)
	{		
		// The music clock drives the demo, so scene timing follows playback rather than frame
		// count.
		demo.run(fmod.FMUSIC_GetTime(module)/1000.0f);	
 
	  	// When the timeline reports it is no longer active, the sound is released and the
	  	// orientation is reset to Angle0 before the application exits.
	  	if(demo.active==0)
		{
 			fmod.Dispose();
 			this.Close();
			
			SystemSettings.ScreenOrientation=ScreenOrientation.Angle0;
 			Application.Exit();
		}		
		// Requesting another paint from inside OnPaint keeps frames coming continuously.
		this.Invalidate();
	}

	/// <summary>
	/// Left empty so the form does not erase its background between frames.
	/// </summary>
	protected override void OnPaintBackground(PaintEventArgs e)
	{
 	}
	
	protected override void OnKeyPress(KeyPressEventArgs e)
	{
		// Any key with a nonzero character code ends the demo, using the same shutdown steps as
		// the end of the timeline.
		if((byte)e.KeyChar>0)
		{
			fmod.Dispose();
			this.Close();

 			SystemSettings.ScreenOrientation=ScreenOrientation.Angle0;
			Application.Exit();
		}
	}
	
	/// <summary>
	/// Startup shows selectform; this form is not created here.
	/// </summary>
	static void Main()
	{
		Application.Run(new selectform());
	}
	void InitializeComponent()
	{
	}
}
}
