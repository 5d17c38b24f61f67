/*
 * Replaces the default Android renderer for every Xamarin.Forms WebView in the app, through the
 * assembly-level export attribute. The replacement makes the native view's background transparent.
 * When a new element is attached, it also sets the page's minimum font size from a device size
 * category obtained through the dependency service.
 */
using System;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Webkit;
using Android.Graphics;
using Xamarin.Forms.Internals;
using Environment = System.Environment;
using Education.Interfaces;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(Education.Droid.CustomRenderer.TransparentWebViewRenderer))]
namespace Education.Droid.CustomRenderer
{
    public class TransparentWebViewRenderer : WebViewRenderer
    {
        public TransparentWebViewRenderer(Context context) : base(context) 
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
           
           base.OnElementChanged(e);
            // Runs on every element change, including one where NewElement is null.
            Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            if(e.NewElement != null)
            {
                // Stays 16 for any category the switch does not list.
                int fSize = 16;
                // For example, a large device yields 14 and an x_xxlarge one yields 26.
                switch (DependencyService.Get<IDeviceSettings>().SizeCategory())
                {
                    case DeviceSizes.SizeCategory.small:
                        fSize = 10;
                        break;
                    case DeviceSizes.SizeCategory.medium:
                        fSize = 12;
                        break;
                    case DeviceSizes.SizeCategory.large:
                        fSize = 14;
                        break;
                    case DeviceSizes.SizeCategory.x_large:
                        fSize = 18;
                        break;
                    case DeviceSizes.SizeCategory.xx_large:
                        fSize = 20;
                        break;
                    case DeviceSizes.SizeCategory.x_xlarge:
                        fSize = 24;
                        break;
                    case DeviceSizes.SizeCategory.x_xxlarge:
                        fSize = 26;
                        break;
                    case DeviceSizes.SizeCategory.x_x_xxlarge:
                        fSize = 30;
                        break;
                }

                // This is a floor: page text styled smaller than fSize is raised to it, and larger
                // text is left unchanged.
                Control.Settings.MinimumFontSize = fSize;
            }
        }

    }
}
