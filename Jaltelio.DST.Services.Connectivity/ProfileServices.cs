/*
 * Loads communication profiles from product content directories and keeps them in three lookups:
 * by profile name, by version string, and per product id as a list of one-entry version-to-profile
 * dictionaries. LoadProfileAsync reads the *.prf.json files in the version's directory and builds
 * a Profile from the first one that matches the requested bus and protocol. It registers that
 * profile unless the product already has one for that version; in that case the new profile is
 * dropped and the stored one is returned. The query methods read these lookups, and
 * GetDeviceElements leaves out names that fail lookup.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Jaltelio.DST.Framework;
    using Jaltelio.DST.Framework.Content;
    using Jaltelio.DST.Framework.Domain.Connectivity;
    using Jaltelio.DST.Ioc;
    using Jaltelio.DST.Logging;

    [Export(typeof(IProfileServices), LifeStyle = ComponentLifeStyle.Singleton)]
    public class ProfileServices : IProfileServices, ILoggable
    {
        /// <summary>
        /// Filled by AddToLookups, which overwrites an earlier profile of the same name, and by
        /// CloneProfile, whose TryAdd keeps an existing entry.
        /// </summary>
        private readonly Dictionary<string, Profile> profilesByName = new Dictionary<string, Profile>();
        /// <summary>
        /// Keyed by version string alone, so when two products load the same version only the last
        /// registered profile stays here; GetProfile and GetProfiles read from it.
        /// </summary>
        private readonly Dictionary<string, Profile> profilesByVersion = new Dictionary<string, Profile>();
        /// <summary>
        /// Maps each product id to a list in which every entry is a dictionary holding a single
        /// version and its profile.
        /// </summary>
        private readonly Dictionary<string, List<Dictionary<string, Profile>>> profilesByProductId = new Dictionary<string, List<Dictionary<string, Profile>>>();

        [Import(true)]
        private readonly IContentServices contentServices = null;

        /// <inherit-doc/>
        public async Task<Profile> LoadProfileAsync(IProductMeta productMeta, string version, BusType bus, ProtocolType protocol)
        {
            var directory = productMeta.Directory.GetDirectory(version);
            var productId = productMeta.Id;
            var contents = await this.contentServices.ReadContent<ProfileContract>(directory, false, "*.prf.json");
            // Files are tried in the order ReadContent returns them; the first one matching both
            // bus and protocol wins, and later files are not looked at.
            foreach (var content in contents)
            {
                if (content.Bus == bus && content.Protocol == protocol)
                {
                    // We have selected the right content, create a real profile
                    var profile = new Profile(content, productId);

                    // Store profile in map of versions contained by a map contained by a list contained by a map of products

                    var miniMap = new Dictionary<string, Profile>();
                    // miniList is stored only when the product has no entry yet; when the product
                    // exists but lacks this version, only miniMap is appended.
                    var miniList = new List<Dictionary<string, Profile>>();
                    miniMap.Add(version, profile);
                    miniList.Add(miniMap);

                    // check the big profilesByProductId dictionary once, then we don't check at any other time later on
                    if (this.profilesByProductId.IsEmpty())
                    {
                        // if the profilesByProductId dictionary is empty
                        // which it always will be the first time
                        this.profilesByProductId.Add(productId, miniList);
                        this.AddToLookups(version, profile);
                        this.LogInfo($"Registering profile: \"{profile.Name}\" using protocol: \"{profile.Protocol}\" and bus: \"{profile.Bus}\" for product: \"{productId}\".");
                        return profile;
                    }
                    else
                    {
                        // if the profilesByProductId dictionary isn't empty
                        foreach (string productKey in this.profilesByProductId.Keys)
                        {
                            // check the top-level to see if we could blindly insert the profile
                            if (this.profilesByProductId.ContainsKey(productId) == false)
                            {
                                // Both checks use productId rather than productKey, so every pass
                                // of the loop gives the same result and the first pass decides.
                                this.profilesByProductId.Add(productId, miniList);
                                this.AddToLookups(version, profile);
                                this.LogInfo($"Registering profile: \"{profile.Name}\" using protocol: \"{profile.Protocol}\" and bus: \"{profile.Bus}\" for product: \"{productId}\".");
                                return profile;
                            }

                            // check the list level to see if the list contains the dictionary with versions
                            if (!this.profilesByProductId[productId].Any(versions => versions.ContainsKey(version)))
                            {
                                // The product is known but the version is new, so the one-entry
                                // map is appended to that product's list.
                                this.profilesByProductId[productId].Add(miniMap);
                                this.AddToLookups(version, profile);
                                this.LogInfo($"Registering profile: \"{profile.Name}\" using protocol: \"{profile.Protocol}\" and bus: \"{profile.Bus}\" for product: \"{productId}\".");
                                return profile;
                            }
                        }

                        // once we exit out of the if/foreach loop, we're guaranteed to have
                        // check the big profilesByProductId dictionary AND the map of versions
                        // so at this point, we just return the appropriate profile
                        return await this.GetProfileByVersionAsync(productId, version);
                    }
                }
            }

            // Null when the directory yields no profile matching both bus and protocol.
            return null;
        }

        public IEnumerable<Profile> GetProfiles()
        {
            // Returns an array copy, which holds only the last profile stored for each version
            // string.
            return this.profilesByVersion.Values.ToArray();
        }

        public IEnumerable<Profile> GetProfilesForProduct(string productId)
        {
            var profiles = new List<Profile>();
            // Each list only holds profiles built with this product id, so the ProductId filter
            // keeps every entry.
            foreach (var productList in this.profilesByProductId.GetValueOrDefault(productId).OrEmpty())
            {
                // add the profiles of each version corresponding to a product ID
                profiles.AddRange(productList.Values.Where(p => p.ProductId == productId));
            }

            return profiles.ToArray();
        }

        public Profile GetProfile(string version)
        {
            // Null for an unknown version; the lookup ignores the product.
            return this.profilesByVersion.GetValueOrDefault(version);
        }

        /// <inheritdoc></inheritdoc>
        public async Task<Profile> GetProfileByVersionAsync(string productId, string version)
        {
            // Throws when the product has never registered a profile, but returns null when the
            // product exists without that version.
            var productList = this.profilesByProductId?.GetValueOrDefault(productId);
            if (productList == null)
            {
                throw new ConnectivityException($"There are no profiles for this product \"{productId}\"");
            }

            foreach (var versionDict in productList)
            {
                if (versionDict.ContainsKey(version))
                {
                    return versionDict?[version];
                }
            }

            return null;
        }

        public Profile FindMostCompatibleProfileForProduct(string productId, Profile originalProfile)
        {
            // Matches on protocol and bus only and returns the first such profile in the product's
            // stored order, or null; originalProfile must not be null.
            return this.GetProfilesForProduct(productId).FirstOrDefault(p => p.Protocol == originalProfile.Protocol && p.Bus == originalProfile.Bus);
        }

        /// <inheritdoc />
        public Profile CloneProfile(string fromName, string toName, string toDisplayName)
        {
            // The source is looked up by profile name only; an unknown name returns null instead
            // of throwing.
            if (!this.profilesByName.TryGetValue(fromName, out var from))
            {
                return null;
            }

            var to = new Profile(from, toName, toDisplayName);
            // TryAdd leaves an existing profile under toName in place, yet the new clone is still
            // returned; clones are not added to the version or product lookups.
            this.profilesByName.TryAdd(toName, to);
            return to;
        }

        private void AddToLookups(string version, Profile profile)
        {
            this.profilesByName[profile.Name] = profile;
            this.profilesByVersion[version] = profile;
        }

        public ProfileDeviceElement GetDeviceElement(string productId, string version, string elementName)
        {
            // Blocks on the lookup; a known product without this version yields a null profile,
            // which the check below turns into a ConnectivityException.
            var profile = this.GetProfileByVersionAsync(productId, version).Result;
            if (profile?.HasElement(elementName) != true)
            {
                throw new ConnectivityException($"There is no element named \"{elementName}\" in the profile version \"{version}\"");
            }

            return profile[elementName];
        }

        public IEnumerable<ProfileDeviceElement> GetDeviceElements(string productId, string version, IEnumerable<string> elementNames)
        {
            var deviceElements = new List<ProfileDeviceElement>();

            // Names without a matching element are skipped, so the result can be shorter than
            // elementNames and keeps their order.
            foreach (var elementName in elementNames)
            {
                try
                {
                    var found = this.GetDeviceElement(productId, version, elementName);
                    deviceElements.Add(found);
                }
                catch (ConnectivityException)
                {
                }
            }

            return deviceElements;
        }
    }
}
