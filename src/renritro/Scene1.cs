using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace renritro
{
    /// <summary>
    /// Placeholder: the scene's effect is lost; it opens on the black screen with the letterbox
    /// bars, then each frame is cleared to black and presented.
    /// </summary>
    public class Scene1 : pscene
    {
        private static Device device;
        Init init;

        public Scene1(Device device1, Init init1)
        {
            device = device1;
            init = init1;
        }

        public override void InitScene(int param)
        {
            init.clr(0);
        }

        public override void Render(int param)
        {
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1f, 0);
            device.BeginScene();
            device.EndScene();
            device.Present();
        }
    }
}
