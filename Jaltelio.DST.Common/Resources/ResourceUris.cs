/*
 * Pack URIs for the PNG images in this assembly's Resources/Images folder, one static field per
 * image, each built when the class is first used. The assembly name is read from the type at run
 * time, so the URIs follow the name of the assembly this class is compiled into.
 */
using System;
using System.IO.Packaging;

namespace Jaltelio.DST.Resources
{
    /// <summary>
    /// Pack URIs of the images of this assembly (Resources/Images).
    /// </summary>
    public static class ResourceUris
    {
        #region Images

        public static readonly Uri AddImage = Create("AddImage.png");

        public static readonly Uri AnalyzeImage = Create("AnalyzeImage.png");

        public static readonly Uri ChangeImage = Create("ChangeImage.png");

        public static readonly Uri ConnectedLight = Create("ConnectedLight.png");

        public static readonly Uri ConsoleImage = Create("ConsoleImage.png");

        public static readonly Uri DefaultActivityImage = Create("DefaultActivityImage.png");

        public static readonly Uri DisconnectedGray = Create("DisconnectedGray.png");

        public static readonly Uri EventImage = Create("EventImage.png");

        public static readonly Uri FolderImage = Create("FolderImage.png");

        public static readonly Uri HandSymbol = Create("HandSymbol.png");

        public static readonly Uri NavigationConnectSelected = Create("NavigationConnectSelected.png");

        public static readonly Uri NavigationConnectUnselected = Create("NavigationConnectUnselected.png");

        public static readonly Uri NavigationSettingsSelected = Create("NavigationSettingsSelected.png");

        public static readonly Uri NavigationSettingsUnselected = Create("NavigationSettingsUnselected.png");

        public static readonly Uri NavigationSitesSelected = Create("NavigationSitesSelected.png");

        public static readonly Uri NavigationSitesUnselected = Create("NavigationSitesUnselected.png");

        public static readonly Uri NavigationSupportSelected = Create("NavigationSupportSelected.png");

        public static readonly Uri NavigationSupportUnselected = Create("NavigationSupportUnselected.png");

        public static readonly Uri PackageImage = Create("PackageImage.png");

        public static readonly Uri PackageSelectedImage = Create("PackageSelectedImage.png");

        public static readonly Uri RemoveImage = Create("RemoveImage.png");

        public static readonly Uri RenameImage = Create("RenameImage.png");

        public static readonly Uri SimulatorImage = Create("SimulatorImage.png");

        public static readonly Uri UpgradeImage = Create("UpgradeImage.png");

        #endregion
        #region Helpers

        /// <summary>
        /// The file name is inserted as given, so it must match the image file's name and extension
        /// exactly.
        /// </summary>
        private static Uri Create(string imageFileName)
        {
            // The scheme name of PackUriHelper registers the "pack" scheme, so that the URI can be parsed before WPF runs.
            return new Uri($"{PackUriHelper.UriSchemePack}://application:,,,/{typeof(ResourceUris).Assembly.GetName().Name};component/Resources/Images/{imageFileName}", UriKind.Absolute);
        }

        #endregion
    }
}
