/*
 * Reads license state for an application and module number from the native XSAdd32 library and
 * turns it into a yes/no answer, an expiry date and messages for the user. S_CheckLicense fetches
 * raw values through S_GetLicenseInfo, which picks the 32- or 64-bit library by process size. It
 * then tests the packed status word with S_IsLicenseOk and converts the expiry with CTimeToDate.
 * The S_CheckLicenseKeyV2 overloads instead call GetLicAllInfo to fill an array of up to 16
 * keyinfostructDLL records. No state is kept between calls.
 */
namespace Lib.License
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public class XSAdd32Wrapper
   {
      //valueur a utiliser pour recupererla valeur extraData
      public const int EXTRADATA_MASK_ADD0 = 100;
      /// <summary>
      /// These four values are the extraDataID choices that S_CheckLicenseKeyV2 maps to data0
      /// through data3; any other ID leaves extraData as the caller passed it.
      /// </summary>
      public const int EXTRADATA_MASK_ADD1 = 200;
      public const int EXTRADATA_MASK_ADD2 = 300;
      public const int EXTRADATA_MASK_ADD3 = 400;

      /// <summary>
      /// Returns the native IsUseKey2OK result unchanged, and passes both ref arguments to native
      /// code as in/out values.
      /// </summary>
      private static UInt32 IsUser2OK_32(
         int AppNB,
         int ModNB,
         int DLL_version,
         int extradataMask,
         ref bool p_MetadateOK,
         ref UInt32 p_ExtraDataValue)
      {
         return NativeMethods.IsUseKey2OK(AppNB, ModNB, DLL_version, extradataMask, ref p_MetadateOK, ref p_ExtraDataValue);
      }

      #region Utility Function

      /// <summary>
      /// Binds to the XSAdd32 library; only valid in a 32-bit process.
      /// </summary>
      private static bool GetLicInfo_32(
         Int32 AppNB,
         int ModNB,
         int DLL_version,
         IntPtr p_SoftKey,
         ref bool p_IsThePC,
         ref Int64 p_CTStart,
         ref Int64 p_CTExpiration,
         ref Int32 p_keyType,
         ref UInt32 p_IsUseKeyOK)
      {
         return NativeMethods.GetLicInfo_32(AppNB,
            ModNB,
            DLL_version,
            p_SoftKey,
            ref p_IsThePC,
            ref p_CTStart,
            ref p_CTExpiration,
            ref p_keyType,
            ref p_IsUseKeyOK);
      }

      /// <summary>
      /// Binds to XSAdd32_x64; only valid in a 64-bit process, since a native library must match
      /// the process bitness.
      /// </summary>
      private static bool GetLicInfo_64(
         Int32 AppNB,
         int ModNB,
         int DLL_version,
         IntPtr p_SoftKey,
         ref bool p_IsThePC,
         ref Int64 p_CTStart,
         ref Int64 p_CTExpiration,
         ref Int32 p_keyType,
         ref UInt32 p_IsUseKeyOK)
      {
         return NativeMethods.GetLicInfo_64(AppNB,
            ModNB,
            DLL_version,
            p_SoftKey,
            ref p_IsThePC,
            ref p_CTStart,
            ref p_CTExpiration,
            ref p_keyType,
            ref p_IsUseKeyOK);
      }

      /// <summary>
      /// Chooses the library by pointer size, so a 64-bit process gets the x64 build, and always
      /// passes 0 as the DLL version.
      /// </summary>
      private static bool S_GetLicenseInfo32or64(
         Int32 AppNB,
         int ModNB,
         IntPtr p_SoftKey,
         ref bool p_IsThePC,
         ref Int64 p_CTStart,
         ref Int64 p_CTExpiration,
         ref Int32 p_keyType,
         ref UInt32 p_IsUseKeyOK)
      {
         if (IntPtr.Size == 8)
         {
            return GetLicInfo_64(AppNB,
               ModNB,
               0,
               p_SoftKey,
               ref p_IsThePC,
               ref p_CTStart,
               ref p_CTExpiration,
               ref p_keyType,
               ref p_IsUseKeyOK);
         }
         else
         {
            return GetLicInfo_32(AppNB,
               ModNB,
               0,
               p_SoftKey,
               ref p_IsThePC,
               ref p_CTStart,
               ref p_CTExpiration,
               ref p_keyType,
               ref p_IsUseKeyOK);

         }
      }

      /// <summary>
      /// Owns the unmanaged key buffer for one native call. Any exception is swallowed, so a
      /// failure before the call returns leaves the result false and the ref outputs at the
      /// caller's values.
      /// </summary>
      private static bool S_GetLicenseInfo(
         Int32 AppNB,
         int ModNB,
         ref bool p_IsThePC,
         ref Int64 p_CTStart,
         ref Int64 p_CTExpiration,
         ref Int32 p_keyType,
         ref UInt32 p_IsUseKeyOK)
      {
         IntPtr p_SoftKey= IntPtr.Zero;
         bool bRC = false;
         String res = String.Empty;
         try
         {
            // Reserves 60 bytes for the native side to write the soft key into; the size the
            // native code writes must fit this.
            p_SoftKey = Marshal.AllocHGlobal(60);
            bRC = S_GetLicenseInfo32or64(AppNB,
               ModNB,
               p_SoftKey,
               ref p_IsThePC,
               ref p_CTStart,
               ref p_CTExpiration,
               ref p_keyType,
               ref p_IsUseKeyOK);
            res =  Marshal.PtrToStringAuto(p_SoftKey);
         }
         catch
         {
         }
         finally
         {
            // The free is wrapped separately so that a failure while releasing cannot escape the
            // method after the main work is done.
            try
            {
               if (p_SoftKey != IntPtr.Zero)
                  Marshal.FreeHGlobal(p_SoftKey);
            }
            catch
            {
            }
         }
         return bRC;
      }


      /// <summary>
      /// Validates the packed 32-bit status word in two stages. The low 24 bits must hash to the
      /// top byte, and then one selected bit among bits 8 to 15 must be set.
      /// </summary>
      private static bool S_IsLicenseOk(UInt32 _IsUseKeyOK_U32)
      {
         bool bRC = false;

         // The top 8 bits hold the expected check byte for the lower 24 bits.
         byte b32_HashFromUint32 = (byte)(_IsUseKeyOK_U32 >> 24);
         //Calcul the hash value for the 24 first LSB BIT
         byte b8_Hash_125_turns = 181;

         // Each step computes hash*9 plus the next byte, truncated to 8 bits. Starting from 181
         // and working from the lowest byte up, a word whose low 24 bits are zero gives 93, then
         // 69, then 109.
         b8_Hash_125_turns = (byte)(((b8_Hash_125_turns << 3) + b8_Hash_125_turns) + (byte)((UInt32)_IsUseKeyOK_U32 & (UInt32)0xFF));
         b8_Hash_125_turns = (byte)(((b8_Hash_125_turns << 3) + b8_Hash_125_turns) + (byte)(((UInt32)_IsUseKeyOK_U32 & (UInt32)0xFF00) >> 8));
         b8_Hash_125_turns = (byte)(((b8_Hash_125_turns << 3) + b8_Hash_125_turns) + (byte)(((UInt32)_IsUseKeyOK_U32 & (UInt32)0xFF0000) >> 16));

         if (b8_Hash_125_turns == b32_HashFromUint32)
         {
            //check shift for license field validity
            byte shiftFields = 8;
            // Each of these seven bits, when set, moves the tested bit up by one, so shiftFields
            // ends between 8 and 15. None of the seven bits lies in that range, so the tested bit
            // never counts itself.
            if ((_IsUseKeyOK_U32 & (UInt32)0x0400000) != 0)
               shiftFields++;
            if ((_IsUseKeyOK_U32 & (UInt32)0x0010000) != 0)
               shiftFields++;
            if ((_IsUseKeyOK_U32 & (UInt32)0x0000040) != 0)
               shiftFields++;
            if ((_IsUseKeyOK_U32 & (UInt32)0x0000008) != 0)
               shiftFields++;
            if ((_IsUseKeyOK_U32 & (UInt32)0x0080000) != 0)
               shiftFields++;
            if ((_IsUseKeyOK_U32 & (UInt32)0x0000002) != 0)
               shiftFields++;
            if ((_IsUseKeyOK_U32 & (UInt32)0x0000020) != 0)
               shiftFields++;



            // Example: the word 0x6D000000 passes the hash, but none of the seven bits is set, so
            // bit 8 is tested, and it is clear, so the result is false.
            bRC = (((Int64)_IsUseKeyOK_U32 & ((Int64)0x0001 << shiftFields)) != 0);
         }
         return bRC;

      }

      /// <summary>
      /// Treats the value as seconds since 1970-01-01 and returns that moment shifted to the
      /// machine's local time zone.
      /// </summary>
      public static DateTime CTimeToDate(Int64 _CTime_S64)
      {
         TimeSpan ts = TimeSpan.FromTicks(_CTime_S64 * (Int64)TimeSpan.TicksPerSecond);
         DateTime convertedDate = new DateTime(1970, 1, 1).AddSeconds((Double)_CTime_S64);

         return TimeZone.CurrentTimeZone.ToLocalTime(convertedDate);
      }
      #endregion

      /// <summary>
      /// Appends one record per key reported by the native call to the caller's list. It returns
      /// true when at least one key was reported, without checking whether any key is valid.
      /// </summary>
      public static bool S_CheckLicenseKeyV2(int _App_i, int _Module_i, int dll_version, List<keyinfostructDLL> keyinfostructList)
      {
         // The native side is told the array holds 16 entries, which caps how many records it
         // should fill.
         keyinfostructDLL[] keysInfos = new keyinfostructDLL[16];
         uint num = NativeMethods.GetLicAllInfoProc(_App_i, _Module_i, dll_version, 16, keysInfos);

         for (int i = 0; i < (long)num; ++i)
            keyinfostructList.Add(keysInfos[i]);
         return num != 0U;
      }

      /// <summary>
      /// Reads only the first reported key. The outputs are written only on success, and extraData
      /// and expiredTime may keep the caller's values even then.
      /// </summary>
      public static bool S_CheckLicenseKeyV2(int _App_i, int _Module_i, int dll_version, int extraDataID, ref long keyVersion, ref long keyType, ref long extraData, ref DateTime expiredTime)
      {
         bool flag = false;
         keyinfostructDLL[] keysInfos = new keyinfostructDLL[16];
         uint num = NativeMethods.GetLicAllInfoProc(_App_i, _Module_i, dll_version, 16, keysInfos);
         // Shows a blocking message box with the key count on every call, before any result is
         // checked.
         System.Windows.Forms.MessageBox.Show(string.Format("key  dddddd num {0} ", num), "License", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
         if (num == 0U)
            return false;
         keyinfostructDLL keyinfostructDll = keysInfos[0];
         // A zero IsUseKeyOK rejects the key. Unlike S_CheckLicense, no hash or bit test from
         // S_IsLicenseOk is applied here.
         if ((long) keyinfostructDll.IsUseKeyOK == 0L)
            return false;
         keyVersion = keyinfostructDll.version;
         keyType = keyinfostructDll.keyType;
         // The case labels match the EXTRADATA_MASK constants; a slot is copied only when its
         // IsUsed flag is exactly 1.
         switch (extraDataID)
         {
            case 100:
               if (keyinfostructDll.IsUsed0 == 1L)
                  extraData = keyinfostructDll.data0;
               break;
            case 200:
               if (keyinfostructDll.IsUsed1 == 1L)
                  extraData = keyinfostructDll.data1;
               break;
            case 300:
               if (keyinfostructDll.IsUsed2 == 1L)
                  extraData = keyinfostructDll.data2;
               break;
            case 400:
               if (keyinfostructDll.IsUsed3 == 1L)
                  extraData = keyinfostructDll.data3;
               break;
         }
         // Only key type 1 carries an expiry here; for other types expiredTime is left unchanged.
         if (1L == (long) keyType)
            expiredTime = XSAdd32Wrapper.CTimeToDate(keyinfostructDll.CTExpiration);
         return true;
      }

      /// <summary>
      /// Returns true only when the native call succeeds and the status word passes S_IsLicenseOk.
      /// It reports problems through modal message boxes, so it must run where a UI can be shown.
      /// </summary>
      public static bool S_CheckLicense(string _pAppName_c, int _App_i, int _Module_i)
      {
         bool bRC = false;
         bool p_IsThePC = false;
         Int64 CTStart = 0;
         Int64 CTExpiration = 0;
         Int32 keyType = 0;
         UInt32 p_IsUseKeyOK = 0;

         DateTime dtExpire = System.DateTime.Now;
         TimeSpan ts;

         if (S_GetLicenseInfo(_App_i,
            _Module_i,
            ref p_IsThePC,
            ref CTStart,
            ref CTExpiration,
            ref keyType,
            ref p_IsUseKeyOK
            ))
         {
            bRC = S_IsLicenseOk(p_IsUseKeyOK);
         }

         if (!bRC)
         {
            System.Windows.Forms.MessageBox.Show(
               String.Format("XSECURE codes are not valid to operate {0} software.\r\n Please generate a License Key File via XSECURE Manager and send your request to support@vendor.example", _pAppName_c), 
               "License Error", 
               System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
         }
         else if (CTExpiration != 0)
         {

            // A zero expiry is taken as no expiry, so no warning is shown for it.
            dtExpire = XSAdd32Wrapper.CTimeToDate(CTExpiration);
            ts = dtExpire - System.DateTime.Now;

            // Already-expired licenses give a negative span and also get this warning. For
            // example, an expiry 10 days away shows it, while 20 days away does not.
            if (ts.TotalDays < 15)
            {
               System.Windows.Forms.MessageBox.Show(
                  string.Format("License Expiration Management.\r\nThe {0} license will expire within two weeks ({1}), please contact Northwind Media to request a license extension.\r\nPhone: +00 0 000 00 00\r\nFax:       +00 0 000 00 99\r\ne-mail:  support@vendor.example", _pAppName_c, dtExpire.ToShortDateString()),
                  "License Warning",
                  System.Windows.Forms.MessageBoxButtons.OK,
                  System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
         }

         return bRC;
      }

      /// <summary>
      /// Gives the same checks as the boolean overload, but reports them through the handler
      /// instead of message boxes.
      /// </summary>
      public static void S_CheckLicense(string _pAppName_c, int _App_i, int _Module_i, EventHandler<LicenseValidateResultEventArgs> validateHandler)
      {
         // Starts as invalid with 0 days, which is what the handler receives if the native call
         // fails.
         LicenseValidateResultEventArgs loLicenseValidateResult = new LicenseValidateResultEventArgs(false, 0);
         bool bRC = false;
         bool isValidLic = false;
         Int64 CTStart = 0;
         Int64 CTExpiration = 0;
         Int32 keyType = 0;
         UInt32 p_IsUseKeyOK = 0;
         DateTime dtExpire = System.DateTime.Now;
         TimeSpan ts;

         if (S_GetLicenseInfo(_App_i,
            _Module_i,
            ref bRC,
            ref CTStart,
            ref CTExpiration,
            ref keyType,
            ref p_IsUseKeyOK))
         {
            isValidLic = S_IsLicenseOk(p_IsUseKeyOK);
            loLicenseValidateResult.IsValid = isValidLic;
         }

         if (!isValidLic)
         {
            loLicenseValidateResult.Message = string.Format("The license is not vaild", _pAppName_c);
         }
         else
         {
            if (CTExpiration != 0)
            {

               dtExpire = XSAdd32Wrapper.CTimeToDate(CTExpiration);
               ts = dtExpire - System.DateTime.Now;
               loLicenseValidateResult.IsValid = true;
               // The cast truncates toward zero, so 14.7 days gives 14 and an expiry 0.5 days past
               // gives 0.
               loLicenseValidateResult.DaysRemaining = (int)ts.TotalDays;
            }

            // Key types other than 1, 2 and 3 leave Message null.
            switch (keyType)
            {
               case 1:
                  // When CTExpiration is 0, dtExpire is still the current time, so this message
                  // shows today's date.
                  loLicenseValidateResult.Message = string.Format("Temporary license  Expired On {0}/{1}/{2}", dtExpire.Day, dtExpire.Month, dtExpire.Year);
                  break;
               case 2:
                  loLicenseValidateResult.Message = "Temporary Global license";
                  break;
               case 3:
                  loLicenseValidateResult.Message = "Permanent license";
                  break;
            }
         }

         // The handler runs synchronously with a null sender, after every field has been set.
         if (null != validateHandler)
            validateHandler(null, loLicenseValidateResult);

      }
   }

   /// <summary>
   /// Declarations for the native exports, all using the cdecl calling convention. The bool
   /// parameters use the default P/Invoke marshalling as a 4-byte Win32 BOOL.
   /// </summary>
   internal static class  NativeMethods
   {
      [DllImport("XSAdd32", EntryPoint = "GetLicInfoV", CallingConvention = CallingConvention.Cdecl)]
      public static extern bool GetLicInfo_32(
         Int32 AppNB,
         int ModNB,
         int DLL_version,
         IntPtr p_SoftKey,
         ref bool p_IsThePC,
         ref Int64 p_CTStart,
         ref Int64 p_CTExpiration,
         ref Int32 p_keyType,
         ref UInt32 p_IsUseKeyOK);

      /// <summary>
      /// Same export name as the 32-bit binding, taken from the x64 library.
      /// </summary>
      [DllImport("XSAdd32_x64", EntryPoint = "GetLicInfoV", CallingConvention = CallingConvention.Cdecl)]
      public static extern bool GetLicInfo_64(
         Int32 AppNB,
         int ModNB,
         int DLL_version,
         IntPtr p_SoftKey,
         ref bool p_IsThePC,
         ref Int64 p_CTStart,
         ref Int64 p_CTExpiration,
         ref Int32 p_keyType,
         ref UInt32 p_IsUseKeyOK);

      [DllImport("XSAdd32", EntryPoint = "IsUseKey2OK", CallingConvention = CallingConvention.Cdecl)]
      public static extern UInt32 IsUseKey2OK(
         int AppNB,
         int ModNB,
         int DLL_version,
         int extradataMask,
         ref bool p_MetadateOK,
         ref UInt32 p_ExtraDataValue);
      /// <summary>
      /// The In and Out attributes copy the array both ways, so records filled by native code
      /// appear in the managed array after the call.
      /// </summary>
      [DllImport("XSAdd32", EntryPoint = "GetLicAllInfo", CallingConvention = CallingConvention.Cdecl)]
      public static extern uint GetLicAllInfoProc(
         int AppNB,
         int ModNB,
         int DLL_version,
         int ArraySize,
         [In, Out] keyinfostructDLL[] pKeyinfoArray);
   }

   /// <summary>
   /// Layout is sequential by default, so field order and widths must match the native record that
   /// GetLicAllInfo fills.
   /// </summary>
   public struct keyinfostructDLL
   {
      public Int64 version;
      public Int64 keyType;
      /// <summary>
      /// The only 32-bit field; its width changes the offsets of every field after it.
      /// </summary>
      public Int32 CTStart;
      public Int64 CTExpiration;
      public Int64 IsUseKeyOK;
      public Int64 data0;
      public Int64 IsUsed0;
      public Int64 data1;
      public Int64 IsUsed1;
      public Int64 data2;
      public Int64 IsUsed2;
      public Int64 data3;
      public Int64 IsUsed3;
   }

}
