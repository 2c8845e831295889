// Stand-in for the XFShapeView package (not served by any registry here): the members the app sets. The
// shape holds its values and shows its content; drawing the outline is the renderer's work.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace XFShapeView
{
    public enum ShapeType
    {
        Box,
        Circle,
        Custom
    }

    public class ShapeView : ContentView
    {
        public ShapeType ShapeType { get; set; }
        public Color Color { get; set; }
        public Color BorderColor { get; set; }
        public float BorderWidth { get; set; }
        public float CornerRadius { get; set; }
        public ObservableCollection<Point> Points { get; set; } = new ObservableCollection<Point>();
    }
}
