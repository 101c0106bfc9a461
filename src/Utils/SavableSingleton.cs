/*
 * Gives each subclass one lazily loaded instance, stored in PlayerPrefs under the subclass's full
 * type name. The first read of Instance registers LitJson converters, reads the stored text,
 * decrypts it with a key joined from three parts and maps the JSON onto the subclass. Save
 * reverses these steps. Reset deletes the entry and drops the instance, so the next read starts
 * fresh.
 */
using System;
using LitJson;
using UnityEngine;

namespace Utils
{
    public abstract class SavableSingleton<T> where T : SavableSingleton<T>, new()
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    // LitJsonは標準状態だとfloatがdoubleとして保存されてしまうので、
                    // floatだと認識できるように調整している
                    JsonMapper.RegisterExporter<float>((obj, writer) => writer.Write(Convert.ToDouble(obj)));
                    // Decimals are written as strings and read back from strings, which keeps
                    // their digits exact. The int-to-long importer lets long fields accept JSON
                    // numbers that LitJson reads as int.
                    JsonMapper.RegisterExporter<decimal>((obj, writer) => writer.Write(Convert.ToString(obj)));
                    JsonMapper.RegisterImporter<double, float>(input => Convert.ToSingle(input));
                    JsonMapper.RegisterImporter<int, long>(input => Convert.ToInt64(input));
                    JsonMapper.RegisterImporter<string, decimal>(input => Convert.ToDecimal(input));

                    // GetString returns an empty string when the key is absent, which sends
                    // control to the new T branch.
                    string data = PlayerPrefs.GetString(GetSaveKey());
                    if (data.Length > 0)
                    {
                        // Save builds this same key, so the two must stay in step or saved data
                        // will not decrypt.
                        string cryptKey = Define.String.UserHashCode.MCRYPT_KEY
                            + StringUtil.MCRYPT_KEY + API.BaseAPI.MCRYPT_KEY;

                        try
                        {
                            string decodeData = StringUtil.Base64DecryptString(data, cryptKey);
                            instance = JsonMapper.ToObject<T>(decodeData);
                        }
                        catch (Exception e)
                        {
                            // Data that cannot be read, such as data saved in an older form, gives a
                            // fresh instance, as a missing key does.
                            Debug.LogError("SavableSingleton load failed. :" + e.Message);
                            instance = new T();
                        }
                    }
                    else
                    {
                        instance = new T();
                    }
                }
                return instance;
            }
        }

        public void Save()
        {
            var jdata = JsonMapper.ToJson(this);

            string cryptKey = Define.String.UserHashCode.MCRYPT_KEY
                + StringUtil.MCRYPT_KEY + API.BaseAPI.MCRYPT_KEY;

            var encData = StringUtil.Base64EncryptString(jdata, cryptKey);

            PlayerPrefs.SetString(GetSaveKey(), encData);
            PlayerPrefs.Save();
        }

        public void Reset()
        {
            PlayerPrefs.DeleteKey(GetSaveKey());
            PlayerPrefs.Save();
            // Code that still holds the old instance keeps using it. Only later reads of Instance
            // get a new one, and that one is a fresh T because the key was just deleted.
            instance = null;
        }

        public bool HasSave()
        {
            return PlayerPrefs.HasKey(typeof(T).FullName);
        }

        private static string GetSaveKey()
        {
            // Renaming the subclass or its namespace changes this key, so data saved under the old
            // name is no longer found.
            return typeof(T).FullName;
        }
    }
}
