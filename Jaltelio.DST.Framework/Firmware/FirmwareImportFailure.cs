/*
 * Reasons an attempt to import a firmware package can be rejected: duplicates, unpacking failures,
 * invalid content, incompatibility and an invalid publisher certificate.
 */
using Jaltelio.DST.Framework.Firmware;

namespace Jaltelio.DST.Framework.Firmware
{
    public enum FirmwareImportFailure
    {
        Duplicate,
        UnableToUnpack,
        Invalid,
        Incompatible,
        IncompatibleVersion,
        InvalidPublisherCertificate
    }
}
