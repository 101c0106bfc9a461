/*
 * Reads and writes an asset bundle catalog in text form. FILE rows give a bundle file name, CRC,
 * version and preload flag, and DATA rows map an asset name to its bundle. Read clears both tables
 * and passes each line to ProcessRow, which keys file entries by lowercased bundle name without
 * extension and data entries by lowercased asset name, and rejects duplicates. Lookups lowercase
 * their argument and go from asset to data row to file row. CheckChanged compares CRC and version,
 * and ToCsv writes the rows back in the format Read accepts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

namespace GameManager
{
    /// <summary>
    /// AssetBundle情報カタログ用データ定義クラス
    /// ファイル情報
    /// </summary>
    public class ABFileInfo
    {
        public const string KEY = "FILE";
        /// <summary>
        /// Raw preload value from the catalog; any non-zero value counts as preload.
        /// </summary>
        protected int PreLoad;
        public const int DEFAULT_VERSION = 1;
        public const int DEFAULT_PRELOAD = 0;

        /// <summary>
        /// Expects [FILE, fileName, CRC, version, preload]; another first field throws
        /// ArgumentException, and fewer than five fields or non-numeric values throw from indexing
        /// or Parse. Example: "FILE,UI/Title.unity3d,12,0,1" gives file name "ui/title.unity3d",
        /// bundle name "title", CRC 12, Version 1 and preload on.
        /// </summary>
        public ABFileInfo(string[] data = null)
        {
            // バージョンデフォルト値設定（クラスメンバ変数を利用しているので先に設定しておく）
            Version = DEFAULT_VERSION;
            CRC = 0;
            PreLoad = DEFAULT_PRELOAD;


            // 外部データがある場合は初期設定を行う
            if (data != null)
            {
                int i = 0;
                if (data[i++] != KEY)
                {
                    throw new System.ArgumentException();
                }
                this.SetAssetBundleFileName(data[i++]);
                this.CRC = uint.Parse(data[i++]);
                this.Version = int.Parse(data[i++]);
                this.PreLoad = int.Parse(data[i++]);
            }

            // バージョンがデフォルト値だった場合にバージョンデフォルトの値で設定し直す
            if (Version <= 0)
            {
                // A version of 0 or below becomes 1, so ToCsv writes 1 for it.
                Version = DEFAULT_VERSION;
            }
        }

        public string AssetBundleFileName { get; private set; }
        public string AssetBundleName { get; private set; }
        public uint CRC { get; private set; }
        public int Version { get; private set; }
        public bool IsPreLoad { get { return (PreLoad != 0); } }

        public void SetAssetBundleFileName(string fileName)
        {
            AssetBundleFileName = fileName.ToLower();
            // The bundle name drops directory and extension, so "ui/title.unity3d" becomes
            // "title", the key FileTable uses.
            AssetBundleName = Path.GetFileNameWithoutExtension(AssetBundleFileName);
        }

        public void SetCRC(uint newCRC)
        {
            this.CRC = newCRC;
        }

        public void SetPreLoad(bool flag)
        {
            // Stored as 1 or 0, while a parsed value such as 2 is kept and written back unchanged
            // by ToCsv.
            PreLoad = (flag) ? 1 : 0;
        }

        public string ToCsv()
        {
            // Same field order the constructor reads.
            return KEY + "," + AssetBundleFileName + "," + CRC + "," + Version + "," + PreLoad;
        }

    }

    /// <summary>
    /// AssetBundle情報カタログ用データ定義クラス
    /// データ情報
    /// </summary>
    public class ABDataInfo
    {
        public const string KEY = "DATA";

        /// <summary>
        /// Expects [DATA, bundleName, assetName]; C# evaluates arguments left to right, so data[1]
        /// is the bundle and data[2] the asset, and a wrong first field throws ArgumentException.
        /// </summary>
        public ABDataInfo(string[] data = null)
        {
            if (data != null)
            {
                int i = 0;
                if (data[i++] != KEY)
                {
                    throw new System.ArgumentException();
                }
                this.SetData(data[i++], data[i++]);
            }
        }

        public string AssetBundleName { get; private set; }
        public string AssetName { get; private set; }

        public void SetData(string assetBundleName, string assetName)
        {
            // Both names are lowercased so lookups that lowercase their input ignore case.
            AssetBundleName = assetBundleName.ToLower();
            this.AssetName = assetName.ToLower();
        }

        public string ToCsv()
        {
            return KEY + "," + AssetBundleName + "," + AssetName;
        }

    }

    /// <summary>
    /// AssetBundle情報カタログクラス
    /// </summary>
    public class ABCatalog
    {
        public const string CATALOG_FILENAME = "catalog.txt";

        /// <summary>
        /// Keyed by lowercased bundle name without directory or extension.
        /// </summary>
        private Dictionary<string, ABFileInfo> FileTable;
        /// <summary>
        /// Keyed by lowercased asset name, so each asset maps to one bundle.
        /// </summary>
        private Dictionary<string, ABDataInfo> DataTable;

        public ABCatalog()
        {
            FileTable = new Dictionary<string, ABFileInfo>();
            DataTable = new Dictionary<string, ABDataInfo>();
        }

        /// <summary>
        /// AssetBundle情報カタログを読み込み
        /// 読み込んだデータを使って、インスタンス化した GameManager.ABCatalog オブジェクトが初期状態になる
        /// </summary>
        /// <param name="csvString">AssetBundleカタログのcsv文字列</param>
        public void Read(string csvString)
        {
            // ファイル情報・データ情報を初期化。
            FileTable.Clear();
            // A null string throws on Length and an empty one leaves both tables empty; since
            // tables are cleared first, a duplicate that throws mid-read leaves only the rows
            // before it.
            DataTable.Clear();

            // 引数で与えられた csvString が空の場合はファイル情報なし扱いとする。
            if (csvString.Length > 0)
            {
                // 引数で与えられた csvString に Windows 形式の改行が入っている可能性があるので、
                // まず、"\r" を取り除いたのち、"\n" で split し、空行は除いて使用する。
                string[] rows = csvString.Replace("\r", string.Empty).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string row in rows)
                {
                    this.ProcessRow(row);
                }
            }
        }

        /// <summary>
        /// csv形式のテキストをReadメソッド用に解析する
        /// </summary>
        /// <param name="row"></param>
        private void ProcessRow(string row)
        {
            string[] row_part = row.Split(',');
            for (int j = 0; j < row_part.Length; j++)
            {
                // Fields are trimmed, so spaces around commas are allowed; lines whose first field
                // is neither FILE nor DATA are skipped.
                row_part[j] = row_part[j].Trim();
            }

            switch (row_part[0])
            {
                case ABFileInfo.KEY:
                    ABFileInfo fileInfo = new ABFileInfo(row_part);
                    // Equal to fileInfo.AssetBundleName, since the file name is already
                    // lowercased.
                    string assetBundleName = Path.GetFileNameWithoutExtension(fileInfo.AssetBundleFileName);
                    if (FileTable.ContainsKey(assetBundleName))
                    {
                        // 同じＡｓｓｅｔＢｕｎｄｌｅ名はだめよー
                        throw new System.ArgumentException("AssetBundleファイル名は重複できません。対象：" + fileInfo.AssetBundleFileName);
                    }
                    this.FileTable.Add(assetBundleName, fileInfo);
                    break;

                case ABDataInfo.KEY:
                    ABDataInfo dataInfo = new ABDataInfo(row_part);
                    if (this.DataTable.ContainsKey(dataInfo.AssetName))
                    {
                        // 同じAsset名はだめよー
                        throw new System.ArgumentException("Asset名は重複できません。対象：" + dataInfo.AssetName);
                    }
                    this.DataTable.Add(dataInfo.AssetName, dataInfo);
                    break;
            }
        }

        /// <summary>
        /// 事前読み込みリスト作成
        /// </summary>
        public List<ABFileInfo> CreatePreLoadList()
        {
            List<ABFileInfo> ret = new List<ABFileInfo>();
            // Order follows the dictionary's enumeration, which is not guaranteed to match catalog
            // order.
            foreach (ABFileInfo info in this.FileTable.Values)
            {
                if (info.IsPreLoad) { ret.Add(info); }
            }
            return ret;
        }

        /// <summary>
        /// ファイル情報を返す (なければnull)
        /// </summary>
        /// <param name="assetName">Asset名</param>
        /// <returns></returns>
        public ABFileInfo GetFileInfoFromAssetName(string assetName)
        {
            assetName = assetName.ToLower();
            if (DataTable.ContainsKey(assetName))
            {
                ABDataInfo dataInfo = this.DataTable[assetName];
                // The DATA row's bundle name is stripped of directory and extension again, so it
                // may be written with or without an extension; a missing bundle gives null.
                return this.GetFileInfoFromAssetBundleName(Path.GetFileNameWithoutExtension(dataInfo.AssetBundleName));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// ファイル情報を返す (なければnull)
        /// </summary>
        /// <param name="assetBundleName">AssetBundle名</param>
        public ABFileInfo GetFileInfoFromAssetBundleName(string assetBundleName)
        {
            assetBundleName = assetBundleName.ToLower();
            if (this.FileTable.ContainsKey(assetBundleName))
            {
                return this.FileTable[assetBundleName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// カタログのAssetBundleファイル情報がターゲットの情報と変化しているか
        /// 変化していればtrue
        /// </summary>
        public bool CheckChanged(ABFileInfo target)
        {
            bool ret = true;
            ABFileInfo info = this.GetFileInfoFromAssetBundleName(target.AssetBundleName);
            if (info != null)
            {
                // A bundle not in the catalog counts as changed; CRC 100 with version 2 against
                // CRC 100 with version 3 is changed, and an identical pair is not.
                ret = (info.CRC != target.CRC) || (info.Version != target.Version);
            }
            return ret;
        }

        /// <summary>
        /// カタログ構造体をcsvのテキスト形式に変換する
        /// </summary>
        public string ToCsv()
        {
            List<string> list = new List<string>();
            foreach (ABFileInfo item in this.FileTable.Values)
            {
                list.Add(item.ToCsv());
            }
            foreach (ABDataInfo item in this.DataTable.Values)
            {
                list.Add(item.ToCsv());
            }
            // FILE rows come before DATA rows, joined with "\n" and with no trailing newline; Read
            // accepts this output.
            return string.Join("\n", list.ToArray());
        }
    }
}
