/*
 * Collects device facts once, when the shared instance is first read: an OS division code, a
 * cleaned model name, the OS version token, a hashed device ID from CommonFunc and a reachability
 * label. The token and hash can be replaced later through the setters. IsConnectNetwork re-reads
 * reachability on each call, so its answer is current rather than fixed at construction.
 * FindExternalStorageDirectory is static and does not touch the instance.
 */
using UnityEngine;

using System;
using Utils;

namespace Utils
{
    /// <summary>
    /// まとめて取得するクラス
    /// </summary>
    public class DeviceInfoUtil
    {
        // 基本情報
        public string OSDiv { get; private set; }
        public string Platform { get; private set; }
        public string OSVersion { get; private set; }


        private static DeviceInfoUtil _instance;

        public string DeviceHash { get; private set; }
        public string DeviceToken { get; private set; }
        public string MACAddress { get; private set; }
        public string ReachabilityType { get; private set; }

        /// <summary>
        /// These are the labels stored in ReachabilityType; IsConnectNetwork compares against
        /// NotConnecting, so only that value means offline.
        /// </summary>
        private readonly string NotConnecting = "NOT";
        private readonly string Carryier = "WWAN";
        private readonly string Wifi = "WIFI";

        DeviceInfoUtil ()
        {
            Debug.Log("create DeviceInfoUtil instance");

            // Stays empty until SetDeviceToken is called, and HasDeviceToken treats empty as no
            // token.
            DeviceToken = string.Empty;

            GetInfoFromDevice();
        }

        // シングルトンでインスタンスを返す
        public static DeviceInfoUtil Instance
        {
            get
            {
                if ( _instance == null)
                {
                    _instance = new DeviceInfoUtil();
                }
                return _instance;
            }
        }

        /// <summary>端末トークンの有無を返す</summary>
        public bool HasDeviceToken()
        {
            // Compares only with the empty string, so a token set to null counts as present.
            if (DeviceToken == string.Empty)
            {
                return false;
            }

            return true;
        }

        /// <summary>デバイスから情報を取得する</summary>
        private void GetInfoFromDevice()
        {
            OSDiv = "2";
            // Spaces become underscores before escaping, so a model "ABC 12" gives "ABC_12"; any
            // other characters that need it are percent-encoded.
            Platform = Uri.EscapeUriString(SystemInfo.deviceModel.Replace(" ", "_"));
            DeviceHash = CommonFunc.Instance.GetAndroidDdeviceID();

            string[] os = SystemInfo.operatingSystem.Split(' ');
            // Takes the third space-separated token; for a string shaped like "Android OS 9 /
            // API-28" that is "9". With fewer than three tokens this throws
            // IndexOutOfRangeException inside the constructor, and the instance is not stored.
            OSVersion = os[2];

            UpdateReachabilityStatus();
        }

        /// <summary>ネットワーク状況を更新する</summary>
        private void UpdateReachabilityStatus()
        {
            // A reachability value outside these three cases leaves the previous label unchanged.
            switch (Application.internetReachability)
            {
                case NetworkReachability.NotReachable:
                    ReachabilityType = NotConnecting;
                    break;

                case NetworkReachability.ReachableViaCarrierDataNetwork:
                    ReachabilityType = Carryier;
                    break;

                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    ReachabilityType = Wifi;
                    break;
            }
        }

        public void SetDeviceHash(string deviceHash)
        {
            DeviceHash = deviceHash;
        }

        public void SetDeviceToken(string deviceToken)
        {
            DeviceToken = deviceToken;
        }

        public bool IsConnectNetwork()
        {
            // Refreshes first, so the result reflects the current connection and not the value
            // captured at construction.
            UpdateReachabilityStatus();
            return (ReachabilityType != NotConnecting);
        }

        /// <summary>外部ストレージの場所を取得</summary>
        public static String FindExternalStorageDirectory()
        {
            // Each using block disposes its Java reference when it exits, in reverse order of
            // creation; the returned path is a managed string and stays valid after that.
            using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject activityObject = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject context = activityObject.Call<AndroidJavaObject>("getApplicationContext"))
            using (AndroidJavaClass mediaScannerConnectionClass = new AndroidJavaClass("android.media.MediaScannerConnection"))
            using (AndroidJavaClass environment = new AndroidJavaClass("android.os.Environment"))
            using (AndroidJavaObject directory = environment.CallStatic<AndroidJavaObject>("getExternalStorageDirectory"))
            {
                String path = directory.Call<String>("toString");
                Debug.Log("external directory:" + path);
                return path;
            }
        }
    }
}
