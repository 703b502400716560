using System;
using System.Collections.Generic;
using Lib.License;

namespace Truck.Unity.Configuration.Lib
{
    /// <summary>
    /// Kind of the licence key. Unregist: no valid key, so the main window does not open.
    /// The others follow the key type the licence library reports (1, 2, 3).
    /// </summary>
    public enum KeyTypeEnum
    {
        Unregist = 0,
        Offline,
        Official,
        Unlimited
    }

    /// <summary>
    /// Licence check through the XSECURE licence library (Lib.License XSAdd32Wrapper). Without the
    /// library, or without a valid unexpired key in it, CheckLicense answers false and KeyType
    /// stays Unregist.
    /// </summary>
    public class XSecureUnity
    {
        public static readonly XSecureUnity instance = new XSecureUnity();

        private const string ApplicationName = "Truck Manager";

        // Application and module numbers of this program in the XSECURE manager.
        private const int ApplicationId = 0;
        private const int ModuleId = 0;
        private const int DllVersion = 0;

        private XSecureUnity()
        {
        }

        public KeyTypeEnum KeyType { get; private set; }

        /// <summary>
        /// XT servers allowed per setup, from the key's first extra data slot.
        /// </summary>
        public int MaxXTNumber { get; private set; }

        /// <summary>
        /// Raised after every check with its result.
        /// </summary>
        public event Action<bool> KeyValidateEvt;

        public bool CheckLicense()
        {
            var isValid = false;
            var keyType = KeyTypeEnum.Unregist;
            var maxXtNumber = 0;
            try
            {
                var keys = new List<keyinfostructDLL>();
                if (XSAdd32Wrapper.S_CheckLicenseKeyV2(ApplicationId, ModuleId, DllVersion, keys))
                {
                    // Only the first key counts, as in XSAdd32Wrapper.S_CheckLicenseKeyV2.
                    var key = keys[0];
                    var expired = key.CTExpiration != 0 && XSAdd32Wrapper.CTimeToDate(key.CTExpiration) < DateTime.Now;
                    if (key.IsUseKeyOK != 0 && !expired && Enum.IsDefined(typeof(KeyTypeEnum), (int)key.keyType))
                    {
                        keyType = (KeyTypeEnum)(int)key.keyType;
                        isValid = keyType != KeyTypeEnum.Unregist;
                        maxXtNumber = key.IsUsed0 == 1 ? (int)key.data0 : 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // DllNotFoundException when the licence library is not installed.
                Logger.Error("TruckManager.log", "XSECURE licence check failed", ex);
            }

            KeyType = isValid ? keyType : KeyTypeEnum.Unregist;
            MaxXTNumber = isValid ? maxXtNumber : 0;
            KeyValidateEvt?.Invoke(isValid);
            return isValid;
        }

        /// <summary>
        /// Tells the user to request a licence key file through the XSECURE manager (the licence
        /// library's own message when no valid key is found).
        /// </summary>
        public void LaunchXSecure()
        {
            try
            {
                XSAdd32Wrapper.S_CheckLicense(ApplicationName, ApplicationId, ModuleId);
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "XSECURE licence message failed", ex);
            }
        }
    }
}
