/*
 * Checks firmware packages, which are zip archives, and package whitelist files. ValidatePackage
 * opens the archive, parses meta.json and runs four checks against it: the SHA-256 of each listed
 * firmware file, the optional factory reset file hash, an RSA-PSS signature over meta.json made
 * with the embedded .cer certificate, and a chain from that certificate to a supplied root,
 * evaluated at the package creation date. WhitelistVerification works on loose files instead: it
 * checks the signature of a whitelist file and looks for a file's hash among the whitelist values.
 * The class keeps no state between calls beyond two delegate fields, so its methods can be called
 * in any order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web.Configuration;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO.Compression;
using System.IO;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Services.Domain.Firmware
{
    public class FirmwarePackageVerification : ILoggable, IDisposable
    {

        #region Package Signature Validation Methods

        /// <summary>
        /// Validation state of a package - Nonvalid/Inconsistent/Verified/Unverified
        /// </summary>
        public enum PackageState { Nonvalid, Inconsistent, Verified, Unverified };

        /// <summary>
        /// Validates a package based on hash, signature and embedded root certificate
        /// </summary>
        /// <param name="zipPath">Path/Filename to zip</param>
        /// <param name="certificatePath">Path/Filename to root certificate</param>
        /// <returns>Validation State - Verified/Nonvalid/Inconsistent</returns>
        public PackageState ValidatePackage(string zipPath, string certificatePath)
        {
            // Any exception from opening the archive, a missing entry or JSON key, parsing or the
            // crypto calls ends up here as Inconsistent. This keeps a package that could not be
            // checked apart from one that failed a check, which is reported as Nonvalid.
            try
            {
                using (ZipArchive zipArchive = ZipFile.OpenRead(zipPath))
                {
                    JObject metaFileJson = this.GetTextContent(zipArchive, "meta.json");
                    var firmwares = metaFileJson["data"]["firmwares"];
                    //Check file hashes
                    bool hashResult = this.VerifyHashes(firmwares, zipArchive);
                    bool factoryResetHashResult = this.VerifyFactoryReset(metaFileJson, zipArchive);
                    //Get the cert and signature files
                    bool signatureResult = this.VerifySignature(zipArchive);
                    //Verify package date is within root cert validity and check root is itself valid
                    bool certResult = this.VerifyCertificate(metaFileJson, zipArchive, certificatePath);
                    // The non-short-circuit & operator means all four checks run and log even
                    // after one has failed. For example, good hashes with a bad signature still
                    // give Nonvalid.
                    return (hashResult & factoryResetHashResult & signatureResult & certResult) ? PackageState.Verified : PackageState.Nonvalid;
                }
            }
            catch
            {
                this.LogWarning("Failed to verify package due to unknown error");
                return PackageState.Inconsistent;
            }
        }

        private bool VerifyHashes(JToken firmwares, ZipArchive archive)
        {

            //Check hash of each file contained
            foreach (JObject file in firmwares)
            {
                string fileName = string.Empty;
                var hash = string.Empty;
                if (file.ContainsKey("file"))
                {
                    fileName = file["file"].ToString();
                    // BitConverter already yields uppercase hex, and uppercasing both sides lets a
                    // lowercase sha256 in meta.json match as well.
                    hash = GetHashString(archive, fileName).ToUpper();
                }
                //Check if sha256 tag is contained
                if (file.ContainsKey("sha256"))
                {
                    var sha256 = file["sha256"].ToString().ToUpper();
                    LogValidation(fileName, sha256, hash);
                    if (!sha256.Equals(hash))
                    {
                        return false;
                    }

                }
            }
            return true;

        }

        private bool VerifyFactoryReset(JObject metaFileJson, ZipArchive archive)
        {
            // A factory reset is optional, so a package without one passes. If one is present but
            // has no sha256, it also passes, but its file must still exist or the hashing throws.
            if (((JObject)metaFileJson["data"]).ContainsKey("factoryReset"))
            {
                JObject factoryFile = metaFileJson["data"]["factoryReset"].ToObject<JObject>();
                string file = factoryFile["file"].ToString();
                var hash = GetHashString(archive, file).ToUpper();
                if (factoryFile.ContainsKey("sha256"))
                {
                    var sha256 = factoryFile["sha256"].ToString().ToUpper();
                    LogValidation(file, sha256, hash);
                    return sha256.Equals(hash);
                }
            }
            return true;
        }

        private bool VerifySignature(ZipArchive archive)
        {
            // meta.json.sig must be an RSA-PSS signature over the SHA-256 of the raw meta.json
            // bytes.
            var signatureFile = "meta.json.sig";
            var metaFile = "meta.json";
            // FindFileInZip returns the last entry whose name contains ".cer". If there is none,
            // reading Name on the null result throws, and ValidatePackage turns that into
            // Inconsistent.
            var certificateFile = FindFileInZip(".cer", archive);
            var result = VerifyHash(archive, signatureFile, certificateFile, metaFile);
            LogValidation(metaFile, signatureFile, certificateFile, result);
            return result;
        }

        private bool VerifyCertificate(JObject metaFileJson, ZipArchive archive, string rootCertPath)
        {
            // The creationDate text becomes the time at which the chain is validated.
            var date = metaFileJson["data"]["creationDate"].ToString();
            var rootCertPaths = new List<string>() { rootCertPath };
            var certificateFile = FindFileInZip(".cer", archive);
            bool result = VerifyCertificate(archive, rootCertPaths, certificateFile, date);
            LogValidation(date, rootCertPaths, certificateFile, result);
            return result;
        }


        private JObject GetTextContent(ZipArchive zipArchive, string zipFileName)
        {
            // GetEntry returns null for a missing name, so Open throws rather than yielding an
            // empty result.
            using (Stream stream = zipArchive.GetEntry(zipFileName).Open())
            using (StreamReader reader = new StreamReader(stream))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        private byte[] GetContent(ZipArchive zipArchive, string zipFileName)
        {
            using (Stream stream = zipArchive.GetEntry(zipFileName).Open())
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The whole entry is buffered in memory before it is hashed or parsed.
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        private byte[] GetHashByteArray(ZipArchive zipArchive, string zipFileName)
        {
            byte[] content = GetContent(zipArchive, zipFileName);
            var hash = GetHash(content);
            return hash;

        }
        private byte[] GetHash(byte[] content)
        {
            using (SHA256 hash256 = SHA256.Create())
            {
                return hash256.ComputeHash(content);
            }
        }

        private string GetHashString(ZipArchive zipArchive, string zipFileName)
        {
            byte[] hash = GetHashByteArray(zipArchive, zipFileName);
            // BitConverter gives "AB-01" for the bytes 0xAB and 0x01, which becomes "AB01" here. A
            // SHA-256 therefore always gives 64 hex characters.
            return BitConverter.ToString(hash).Replace("-", "");
        }

        private bool VerifyHash(ZipArchive zipArchive, string sign, string cert, string data)
        {
            byte[] signature = GetContent(zipArchive, sign);
            byte[] certificate = GetContent(zipArchive, cert);
            byte[] fileHash = GetHashByteArray(zipArchive, data);
            var publickey = new X509Certificate2(certificate).GetRSAPublicKey();
            // VerifyHash receives an already computed digest, so the algorithm named here must
            // match the SHA-256 used by GetHash.
            bool result = publickey.VerifyHash(fileHash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);

            return result;
        }

        private bool VerifyCertificate(ZipArchive zipArchive, List<string> rootCertPaths, string certFile, string dateStr)
        {
            using (var chain = new X509Chain())
            {
                // Revocation is not checked, so chain building needs no network access.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                var rootCerts = new List<X509Certificate2>();
                foreach (var rootCertPath in rootCertPaths)
                {
                    var rootCert = new X509Certificate2(rootCertPath);
                    // Adding the roots to ExtraStore lets the chain builder reach them even though
                    // they are not installed in a system store.
                    chain.ChainPolicy.ExtraStore.Add(rootCert);
                    rootCerts.Add(rootCert);
                }
                // This flag lets Build succeed when the root is not trusted by the system. Trust
                // instead comes from the raw-byte comparison with the supplied roots at the end of
                // this method.
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                // DateTime.Parse uses the current culture. Because validity is judged at the
                // package creation date, a certificate that has since expired still passes if it
                // was valid then.
                chain.ChainPolicy.VerificationTime = DateTime.Parse(dateStr);
                var certificate = new X509Certificate2(GetContent(zipArchive, certFile));
                if (!chain.Build(certificate))
                {
                    return false;
                }
                //The chain must end in one of the given root certificates
                var chainRoot = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
                // The raw DER bytes are compared, so only the exact supplied root certificate
                // matches, not merely one with the same subject.
                return rootCerts.Any(r => r.RawData.SequenceEqual(chainRoot.RawData));
            }

        }

        /// <summary>
        /// Matching is by substring on the entry name, and the last match wins when several entries
        /// contain the pattern.
        /// </summary>
        Func<string, ZipArchive, string> FindFileInZip = (pattern, archive) =>
        {
            return archive.Entries.Where(e => e.Name.Contains(pattern)).LastOrDefault().Name;
        };

        #region Whitelist Signature Validation

        /// <summary>
        /// Reads the whole file from disk, and throws if the file is missing.
        /// </summary>
        Func<string, byte[]> GetFileContent = (string fileName) =>
        {
            return System.IO.File.ReadAllBytes(fileName);
        };

        /// <summary>
        /// Uses the same RSA-PSS and SHA-256 scheme as VerifyHash, but reads the signature,
        /// certificate and signed data from disk paths.
        /// </summary>
        private bool VerifyBySignature(string sign, string cert, string data)
        {
            byte[] signature = GetFileContent(sign);
            byte[] certificate = GetFileContent(cert);
            byte[] fileHash = GetHashByteArrayFile(data);
            var publickey = new X509Certificate2(certificate).GetRSAPublicKey();
            bool result = publickey.VerifyHash(fileHash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
            return result;
        }

        private byte[] GetHashByteArrayFile(string fileName)
        {
            byte[] content = GetFileContent(fileName);
            var hash = GetHash(content);
            return hash;
        }


        private bool VerifyFileHash(string hash, string file)
        {
            using (StreamReader r = new StreamReader(file))
            {
                // The whitelist is a JSON object. Only its property values are compared, and the
                // property names are ignored.
                dynamic whitelist = JsonConvert.DeserializeObject<dynamic>(r.ReadToEnd());
                Dictionary<string, string> hashesByName = new Dictionary<string, string>();
                foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(whitelist))
                {
                    hashesByName[p.Name] = p.GetValue(whitelist);
                }
                // ContainsValue compares strings exactly and case-sensitively, so the whitelist
                // must hold the lowercase hex digest.
                return hashesByName.ContainsValue(hash);
            }
        }

        /// <summary>
        /// file is the file whose hash must appear in the whitelist, filePath is the whitelist
        /// itself, and signature and certificatePath verify the whitelist. Any exception is treated
        /// as not whitelisted.
        /// </summary>
        public bool WhitelistVerification(string file, string certificatePath, string filePath, string signature)
        {
            try
            {
                // Lowercase hex is used here, unlike the uppercase comparison used for package
                // hashes.
                var hash = BitConverter.ToString(GetHashByteArrayFile(file)).Replace("-", string.Empty).ToLower();
                var isValidSig = VerifyBySignature(signature, certificatePath, filePath);
                var hashResult = VerifyFileHash(hash, filePath);
                this.LogDebug(string.Format("Whitelist is valid: {0}", isValidSig));
                this.LogDebug(string.Format("Filehash is valid: {0}, hash: {1}", hashResult, hash));
                // Both the whitelist signature and the hash lookup must succeed.
                return isValidSig == true && hashResult == true ? true : false;
            }
            catch
            {
                this.LogInfo("Package is not included in package whitelist.");
                return false;
            }
        }

        #endregion

        private void LogValidation(string file, string fileHash, string hash)
        {
            this.LogDebug("<Verifing file and filehash>");
            this.LogDebug("File name: " + file);
            this.LogDebug("Comparing hash: " + fileHash);
            this.LogDebug("File hash: " + hash);
            // Uses the same Equals comparison as the caller, so the logged result matches the
            // decision.
            this.LogDebug(string.Format("Hash correct: {0}", fileHash.Equals(hash)));

        }

        private void LogValidation(string file, string signature, string certificate, bool valid)
        {
            this.LogDebug("<Verifing signature with certificate>");
            this.LogDebug("File name: " + file);
            this.LogDebug("Certificate: " + certificate);
            this.LogDebug("Signature: " + signature);
            this.LogDebug(string.Format("Valid: {0}", valid));

        }

        private void LogValidation(string date, List<string> rootCertPaths, string certificate, bool valid)
        {
            this.LogDebug("<Verifing root certificate>");
            this.LogDebug("Date: " + date);
            this.LogDebug("Certificate: " + certificate);
            rootCertPaths.ForEach(rp => { this.LogDebug("Root certificate: " + rp); });
            this.LogDebug(string.Format("Valid: {0}", valid));
        }

        #endregion

        /// <summary>
        /// The class holds no disposable resources, so Dispose only suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

    }
}
