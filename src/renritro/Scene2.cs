using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace renritro
{
    /// <summary>
    /// Placeholder: the scene's effect is lost; each frame is cleared to black and presented.
    /// </summary>
    public class Scene2 : pscene
    {
        private static Device device;

        public Scene2(Device device1)
        {
            device = device1;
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
