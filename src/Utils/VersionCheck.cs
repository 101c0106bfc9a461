using UnityEngine;

namespace Utils
{
    public class VersionCheck
    {

/// <summary>
/// get bundle version.
/// </summary>
        public static string ObtainAppVersion()
        {

            string storeAppVersion = "1.0.0";

#if UNITY_EDITOR

#elif UNITY_ANDROID

            storeAppVersion = AndroidVersioCheck.ObtainAppVersionName_Android();

#elif UNITY_IOS || UNITY_IPHONE

            storeAppVersion = VersionCheckIOS.ObtainAppVersionName_iOS();
#endif

            return storeAppVersion;
        }

/// <summary>
/// change bundle version change to the integer.
/// </summary>
        public static int ObtainAppVersionIdentifier()
        {
            return ConvertCompareInteger( ObtainAppVersion() );
        }

/// <summary>
/// check version with store version (and next store version).
/// </summary>
/// <returns><c>false</c>, if latest version, <c>true</c> otherwise.</returns>
/// <param name="storeVersion_in">Store version.</param>
/// <param name="nextstoreVersion_in">Nextstore version.</param>
        public static bool CheckLatestVersion(string storeVersion_in, string nextstoreVersion_in)
        {
            int userVersion = ConvertCompareInteger( ObtainAppVersion() );
            int storeVersion = ConvertCompareInteger( storeVersion_in );
            int nextstoreVersion = ConvertCompareInteger( nextstoreVersion_in );

            Debug.Log(("userVersion =" + userVersion + " storeVersion =" + storeVersion + " nextstoreVersion =" + nextstoreVersion));

            return ( userVersion == storeVersion || userVersion == nextstoreVersion );
        }

/// <summary>
/// change bundle version change to the integer.
/// </summary>
/// <returns>The compare integer.</returns>
/// <param name="bundleVersion">Bundle version.</param>
        private static int ConvertCompareInteger(string bundleVersion)
        {
            string[] elements = bundleVersion.Split('.');

            // Each part has three digits, so 1.10.0 and 2.0.0 stay apart.
            int large = int.Parse( elements[0] ) * 1000000;
            int med   = int.Parse( elements[1] ) * 1000;
            int small = int.Parse( elements[2] );

            return large + med + small;
        }
    }
}
