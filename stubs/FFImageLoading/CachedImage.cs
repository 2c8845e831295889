// Stand-in for the Xamarin.FFImageLoading.Forms and .Transformations packages (not served by any registry
// here): the members the app sets. The image holds its values; loading and drawing are the renderer's work.
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory,
        Disk,
        All,
        None
    }
}

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : Work.ITransformation
    {
        public double BorderSize { get; set; }
        public string BorderHexColor { get; set; }
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ImageSource ErrorPlaceholder { get; set; }
        public int RetryCount { get; set; }
        public Cache.CacheType? CacheType { get; set; }
        public int? LoadingDelay { get; set; }
        public bool? FadeAnimationEnabled { get; set; }
        public bool? BitmapOptimizations { get; set; }
        public List<Work.ITransformation> Transformations { get; set; } = new List<Work.ITransformation>();
    }
}
