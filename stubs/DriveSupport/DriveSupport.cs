// Stand-in for the DriveSupport (Optibus drive) library. The library only works with a licence key issued for it;
// this stand-in has no issued key to check against, so it refuses every key, as the library refuses a wrong one:
// the constructor reports ERR_INVALID_KEY and every call on the unlicensed instance ends in ERR_INVALID_KEY.
namespace DriveSupport
{
    public class DriveSupport
    {
        public enum ErrCodeIndex
        {
            ERR_OK = 0x00,
            ERR_INVALID_KEY = 0x01
        }

        public DriveSupport(string key, string supportFilesFolder, string portName, int address, out ErrCodeIndex errorCode)
        {
            errorCode = this.CheckLicence();
        }

        public ErrCodeIndex EnableCommunication()
        {
            return this.CheckLicence();
        }

        public ErrCodeIndex DisableCommunication()
        {
            return this.CheckLicence();
        }

        public ErrCodeIndex ApplyFirmware(string filePath, IProgressFeedback progressFeedback, bool force)
        {
            return this.CheckLicence();
        }

        public ErrCodeIndex AttemptCorruptBootLoaderRecovery()
        {
            return this.CheckLicence();
        }

        // No key is issued for this stand-in: the instance is never licensed.
        private ErrCodeIndex CheckLicence()
        {
            return ErrCodeIndex.ERR_INVALID_KEY;
        }
    }
}
