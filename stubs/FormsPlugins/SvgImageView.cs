// Stand-in for TwinTechsForms.NControl.SvgImageView: an image whose SVG comes from an embedded
// resource of SvgAssembly, named by SvgPath.
using System.IO;
using System.Reflection;
using Xamarin.Forms;

namespace TwinTechsForms.NControl
{
    public class SvgImageView : Image
    {
        public static readonly BindableProperty SvgPathProperty =
            BindableProperty.Create(nameof(SvgPath), typeof(string), typeof(SvgImageView), null,
                propertyChanged: (b, o, n) => ((SvgImageView)b).Load());

        public Assembly SvgAssembly { get; set; }

        public string SvgPath
        {
            get => (string)GetValue(SvgPathProperty);
            set => SetValue(SvgPathProperty, value);
        }

        /// <summary>The SVG text loaded from the resource, or null when it is missing.</summary>
        public string Svg { get; private set; }

        private void Load()
        {
            using var stream = SvgAssembly?.GetManifestResourceStream(SvgPath ?? string.Empty);
            Svg = stream == null ? null : new StreamReader(stream).ReadToEnd();
        }
    }
}
