// Stand-in for HelixToolkit.Wpf.SunLight: a white directional light shining down at an angle.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class SunLight : ModelVisual3D
    {
        public SunLight()
        {
            Content = new DirectionalLight(Colors.White, new Vector3D(-1, -1, -2));
        }
    }
}
