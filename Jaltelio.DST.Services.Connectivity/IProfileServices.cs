using System.Collections.Generic;
using System.Threading.Tasks;

using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Domain.Connectivity;

namespace Jaltelio.DST.Services.Connectivity
{
    /// <summary>
    /// This service provides the information profiles for other services.
    /// </summary>
    public interface IProfileServices
    {
        /// <summary>
        /// Loads a profile with the specified information.
        /// </summary>
        /// <param name="productMeta">The product to load the profile of.</param>
        /// <param name="version">The version to be loaded.</param>
        /// <param name="bus">The used bus.</param>
        /// <param name="protocol">The used protocol.</param>
        /// <returns>The loaded profile.</returns>
        Task<Profile> LoadProfileAsync(
            IProductMeta productMeta, string version,
            BusType bus, ProtocolType protocol);

        /// <summary>
        /// Returns only the profiles for one product; GetProfiles returns every profile regardless
        /// of product.
        /// </summary>
        IEnumerable<Profile> GetProfilesForProduct(string productId);
        IEnumerable<Profile> GetProfiles();

        /// <summary>
        /// Matches on version alone. Unlike GetProfileByVersionAsync, no product id narrows the
        /// search.
        /// </summary>
        Profile GetProfile(string version);

        Task<Profile> GetProfileByVersionAsync(string productId, string version);

        /// <summary>
        /// Finds the most compatible profile for a product.
        /// </summary>
        /// <param name="productId">
        /// Product Id to find the most compatible profile for.</param>
        /// <param name="originalProfile">
        /// Originally found profile that is not compatible.</param>
        /// <returns>
        /// The most compatible profile for the given product.</returns>
        Profile FindMostCompatibleProfileForProduct(string productId,
            Profile originalProfile);

        /// <summary>
        /// Gets a device element with the specified name from a profile.
        /// </summary>
        /// <param name="productId">Product Id to get DE from.</param>
        /// <param name="version">Profile version to get DE from.</param>
        /// <param name="elementName">Name of the DE to get.</param>
        /// <returns>
        /// The DE with the provided name on success, null otherwise.
        /// </returns>
        ProfileDeviceElement GetDeviceElement(
            string productId,
            string version,
            string elementName);

        /// <summary>
        /// Batch form of GetDeviceElement that looks up several element names within one product
        /// and profile version.
        /// </summary>
        IEnumerable<ProfileDeviceElement> GetDeviceElements(
            string productId,
            string version,
            IEnumerable<string> elementNames);

        /// <summary>
        /// Copies the profile named fromName under a new name and display name.
        /// </summary>
        Profile CloneProfile(string fromName, string toName, string toDisplayName);
    }
}
