// Stand-in for the AiForms.Effects package (not served by any registry here): the Border attached
// properties the app sets. They hold their values; drawing the border is the platform renderer's work.
using Xamarin.Forms;

namespace AiForms.Effects
{
    public static class Border
    {
        public static readonly BindableProperty OnProperty =
            BindableProperty.CreateAttached("On", typeof(bool), typeof(Border), false);

        public static readonly BindableProperty WidthProperty =
            BindableProperty.CreateAttached("Width", typeof(double), typeof(Border), 0d);

        public static readonly BindableProperty RadiusProperty =
            BindableProperty.CreateAttached("Radius", typeof(double), typeof(Border), 0d);

        public static void SetOn(BindableObject view, bool value) => view.SetValue(OnProperty, value);
        public static bool GetOn(BindableObject view) => (bool)view.GetValue(OnProperty);
        public static void SetWidth(BindableObject view, double value) => view.SetValue(WidthProperty, value);
        public static double GetWidth(BindableObject view) => (double)view.GetValue(WidthProperty);
        public static void SetRadius(BindableObject view, double value) => view.SetValue(RadiusProperty, value);
        public static double GetRadius(BindableObject view) => (double)view.GetValue(RadiusProperty);
    }
}
