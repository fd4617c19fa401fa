// Stand-in for Microsoft.WindowsCE.Forms: the device's screen orientation setting, kept in memory.
// Its values are those of System.Windows.Forms.ScreenOrientation, which the full framework has.
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public static class SystemSettings
    {
        public static ScreenOrientation ScreenOrientation { get; set; }
    }
}
