// Stand-in for the maker's QC image panel (WPF control, not to be had): shows the first frame of each
// instance handed to it as a 16-bit grey image.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NovelImageObjectNS;

namespace NovelQCGeneralControl
{
    public class NovelQCImagePanel : UserControl
    {
        public NovelQCImagePanel()
        {
            UniformGrid containers = new UniformGrid();
            Content = containers;
            ImageViewController = new ImageViewController(containers);
        }

        public ImageViewController ImageViewController { get; }
    }

    public class ImageViewController
    {
        private readonly UniformGrid m_containers;

        public ImageViewController(UniformGrid containers)
        {
            m_containers = containers;
        }

        public void ClearImageContainers()
        {
            m_containers.Children.Clear();
        }

        public void AddImageContainer(NovelInstance inst)
        {
            ushort[] pixels = inst.GetFrame_NM(-1, -1, -1, -1, -1, -1, -1, -1, -1)[0].GetPixelData<ushort>();
            BitmapSource bitmap = BitmapSource.Create(inst.Width, inst.Height, 96, 96, PixelFormats.Gray16, null, pixels, inst.Width * 2);
            m_containers.Children.Add(new Image { Source = bitmap, Stretch = Stretch.Uniform });
        }
    }
}
