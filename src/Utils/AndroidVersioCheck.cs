/*
 * Reads the running Android app's version name through Unity's Java bridge. The version getter
 * asks the package-info helper for this app's package record and reads its versionName field. If
 * any step of the Java call chain throws, it logs the error and falls back to a fixed default.
 */
using UnityEngine;

namespace Utils
{
    public class AndroidVersioCheck
    {
        /// <summary>
        /// app bundle version obtain for android.
        /// </summary>
        public static string ObtainAppVersionName_Android()
        {
            // This value is kept as the result whenever the bridge lookup below throws.
            string versionName = "1.0.0";
            try
            {
                AndroidJavaObject packageInfoObject = ObtainPackageInfo();
                versionName = packageInfoObject.Get<string>( "versionName" );

            }
            catch ( System.Exception ex  )
            {
                Debug.Log("ObtainAppVersionName_Android error: " + ex.Message );

                return versionName;
            }

            return versionName;
        }


        public static AndroidJavaObject ObtainPackageInfo()
        {

                AndroidJavaClass unity_player = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );

                // Goes from UnityPlayer's current activity to the application context, whose
                // package manager and package name drive the lookup below.
                AndroidJavaObject activity = unity_player.GetStatic<AndroidJavaObject>( "currentActivity" ).Call<AndroidJavaObject>( "getApplicationContext" );
                AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>( "getPackageManager" );

                // Asks the package manager for this app's own package record, passing its
                // GET_ACTIVITIES constant as the query flags.
                AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>(
                                                "getPackageInfo",
                                                activity.Call<string>( "getPackageName" ),
                                                packageManager.GetStatic<int>( "GET_ACTIVITIES" )
                                            );


            return packageInfo;
        }
    }
}
