/*
 * Decides whether the license stored under one per-user registry key lets this build run, and
 * records EULA acceptance under the same key. ReadLicense pulls the licensee and license text from
 * that key and passes them to GetLicenseState. GetLicenseState first checks a blocked-name list,
 * then decodes the license to a creation date and compares it with the build's link timestamp,
 * which is read from the executable's PE header. A license stays valid for builds released within
 * freeUpgradesForThisManyDays of its creation; later builds need an upgrade. WriteLicense and
 * SignEula create the key if it is absent, while the readers treat a missing key or value as
 * invalid or unsigned.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Web.Services.Protocols;

namespace Syrenor.SqlSpec
{
	internal static class License
	{
		internal const string registryPath = @"SOFTWARE\Syrenor\SqlSpec\2.0";
        /// <summary>
        /// Filled once by the static constructor; IsTheif compares against it case-insensitively.
        /// </summary>
        private static List<string> theives;
        private static int freeUpgradesForThisManyDays = 365;

        static License()
        {
            theives = new List<string>();
            theives.Add("blocked.user1@mail.example");
            theives.Add("blocked.user2@mail.example");
        }

        private static DateTime whenReleased = DateTime.MinValue;
        internal static DateTime WhenReleased 
        {
            get 
            {
                // MinValue means the file has not been read yet, so the header is parsed once and
                // cached for later calls.
                if (whenReleased == DateTime.MinValue)
                {
                    string exePath;
                    exePath = Assembly.GetCallingAssembly().Location;
                    // Only the first 2048 bytes are read, so the PE header must lie within them
                    // for the offsets below to work.
                    byte[] b = new byte[2048];
                    System.IO.Stream s = null;
                    try
                    {
                        s = new System.IO.FileStream(exePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        s.Read(b, 0, 2048);
                    }
                    finally
                    {
                        if (s != null)
                        { s.Close(); }
                    }

                    // Offset 60 holds the PE header's position; 8 bytes past it, after the
                    // signature, machine and section count, is the link time in seconds since 1970
                    // UTC.
                    int i = BitConverter.ToInt32(b, 60);
                    int secondsSince1970 = BitConverter.ToInt32(b, i + 8);
                    
                    DateTime d = new DateTime(1970, 1, 1, 0, 0, 0);
                    d = d.AddSeconds(secondsSince1970);
                    // Only the whole-hour part of the local UTC offset is added.
                    d = d.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(d).Hours);
                    whenReleased = d;
                }

                return whenReleased;
            }
        }

		public static void WriteLicense(string licensee, string license)
		{
			using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(registryPath))
			{
				rk.SetValue("License", license);
				rk.SetValue("Licensee", licensee);
			}
		}

		public static LicenseState ReadLicense()
		{
			try
			{
				using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(registryPath, false))
				{
					// Registry errors anywhere in this block also give Invalid through the catch.
					if (rk == null)
						return LicenseState.Invalid;

					object license = rk.GetValue("License");
					if (license == null)
						return LicenseState.Invalid;

					object licensee = rk.GetValue("Licensee");
					if (licensee == null)
						return LicenseState.Invalid;

                    string strLicense = license.ToString();
                    if (string.IsNullOrEmpty(strLicense))
                        return LicenseState.Invalid;

                    string strLicensee = licensee.ToString();
                    if (string.IsNullOrEmpty(strLicensee))
                        return LicenseState.Invalid;

                    return GetLicenseState(strLicensee, strLicense);
                }
			}
			catch { return LicenseState.Invalid; }
		}

        private static bool IsTheif(string licensee)
        {
            foreach (string thief in theives)
            {
                if (string.Compare(licensee, thief, true) == 0)
                    return true;
            }

            return false;
        }

		public static LicenseState GetLicenseState(string licensee, string license)
		{
            if (IsTheif(licensee))
                return LicenseState.Theif;

            try
			{
				// The decoded text must contain the licensee, and removing it must leave text
				// Convert.ToDateTime can parse; otherwise the result is Invalid.
				byte[] buff = Convert.FromBase64String(license);
				ASCIIEncoding enc = new ASCIIEncoding();
				string unencoded = enc.GetString(buff);
				
				if (unencoded.IndexOf(licensee) < 0)
					return LicenseState.Invalid;

				// now take out licensee (the original concatenation)
				// and check for expiration.
				unencoded = unencoded.Replace(licensee, "");
				// For example, a build 400 days after the license date gives 400 > 365 and so
				// RequiresUpgrade, while a build 30 days after gives Valid; a build older than the
				// license gives a negative span, which is also Valid.
				DateTime dateCreated = Convert.ToDateTime(unencoded);

				// if we are within the acceptable upgade window, return valid immediatly.
				if (WhenReleased.Subtract(dateCreated).TotalDays <= freeUpgradesForThisManyDays)
					return LicenseState.Valid;

                return LicenseState.RequiresUpgrade;
			}
			catch { return LicenseState.Invalid; }
		}

		public static void SignEula()
		{
			using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(registryPath))
			{
				rk.SetValue("Eula", 1);
			}
		}

		public static bool SignedEula()
		{
			using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(registryPath, false))
			{
				if (rk == null)
					return false;

				object eula = rk.GetValue("Eula");
				if (eula == null)
					return false;

                try
                {
                    // A value that cannot convert to int, or any number other than 1, counts as
                    // unsigned.
                    return Convert.ToInt32(eula) == 1;
                }
                catch
                {
                    return false;
                }
            }
		}
	}
}
