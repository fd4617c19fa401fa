/*
 * Clears a horizontal band of the render target in a colour chosen by param, with the band's
 * height stepping up as the scene time grows, then presents the frame with nothing drawn.
 * InitScene must run before Render, because Render sizes the band from the viewport saved there
 * and restores that viewport afterwards.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace renritro
{
    public class Scene4 : pscene
    {
        /// <summary>
        /// Static, so constructing another Scene4 replaces the device for every instance.
        /// </summary>
        private static Device device;
        Viewport oldView;
        Viewport frontView;


        public Scene4(Device device1)
        {
            device = device1;
        }

        public override void PrepareScene(int param)
        {
           
        }

        public override void InitScene(int param)
        {
            oldView = device.Viewport;
        }

        public override void Render(int param)
        {
            frontView = new Viewport();
            frontView.X = 0;
            frontView.Y = (oldView.Height/10);
            frontView.Width = oldView.Width;
            // Height steps in tenths of the saved height: with oldView.Height 600 and time 0.5,
            // Math.Ceiling gives 4, so 600 - 120 - 60*4 = 240; time 1 gives 360, and time 0 gives
            // 0.
            frontView.Height = oldView.Height-(oldView.Height / 10) * 2-(int)(oldView.Height / 10 *(8-(float)Math.Ceiling(time*7)) * 1);
            frontView.MinZ = 0f;
            frontView.MaxZ = 1f;
            // Clear with no rectangles clears only the current viewport, so this limits the fill
            // to the band.
            device.Viewport = frontView;


            if (param == 0)
            {

                device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, System.Drawing.Color.DarkGray, 1f, 0);
            }
            else if (param == 1)
            {
                device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, System.Drawing.Color.Black, 1f, 0);
            }
            else if (param == 2)
            {
                device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, System.Drawing.Color.White, 1f, 0);
            }
            else
            {
                // Any param other than 0, 1 or 2 replaces the band with one starting at the top
                // edge, H/10 times Math.Ceiling(time*9) high; for a height of 600 at time 0.5 that
                // is 60*5 = 300.
                frontView.X = 0;
                frontView.Y = 0;
                frontView.Width = oldView.Width;
                frontView.Height = (int)(oldView.Height / 10*(float)Math.Ceiling(time * 9));
                frontView.MinZ = 0f;
                frontView.MaxZ = 1f;
                device.Viewport = frontView;

                device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, System.Drawing.Color.Black, 1f, 0);
            }
            // Leaves the device with the viewport it had when InitScene ran.
            device.Viewport = oldView;

          

            device.BeginScene();


            device.EndScene();
            device.Present();
        }

        public override void Cleanup(int param)
        {
        }
    }
}
