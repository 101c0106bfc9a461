/*
 * Reads, writes and deletes byte files addressed by a directory and a file name joined with a
 * forward slash. The read and delete paths first call the existence check. Exceptions from the
 * file calls themselves are caught and logged rather than thrown, and surface as false, null or a
 * silent return.
 */
using System;
using System.IO;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// IOUtility
    /// </summary>
    public class IO
    {
        /// <summary>
        /// 特定の場所にbyte配列ファイルを作成する
        /// </summary>
        /// <returns>ファイル生成のsuccess/faile</returns>
        /// <param name="writeData">書き込みデータ</param>
        /// <param name="savePath">書き込まれるファイルパス</param>
        /// <param name="fileName">書き込みされるファイル名</param>
        public static bool WriteBytesAtFile(byte[] writeData, string savePath, string fileName)
        {
            // ディレクトリが無い場合は作成する
            if (!System.IO.Directory.Exists(savePath))
            {
                // Creates the directory, including any missing parents, before writing. This step
                // sits outside the try, so an exception here reaches the caller instead of
                // becoming false.
                System.IO.Directory.CreateDirectory(savePath);
            }

            bool success = false;
            // The path is built with a literal slash: "data" and "a.bin" give "data/a.bin". The
            // read and delete methods join the same way, so the same pair always addresses the
            // same file.
            string filePath = savePath + "/" + fileName;

            try
            {
                // ファイル書き込み
                File.WriteAllBytes(filePath, writeData);
                // This is set only after WriteAllBytes returns, so false means the write threw.
                success = true;
            }
            catch(Exception e)
            {
                // デバッグログを表示
                Debug.Log("write failure" + e.Message);
            }
            return success;
        }

        /// <summary>
        /// 特定の場所に存在するbyte配列ファイルを読みこみ
        /// </summary>
        /// <returns>読みこまれたファイルのbyte配列</returns>
        /// <param name="savePath">読み込まれるファイルパス</param>
        /// <param name="fileName">読み込みされるファイル名</param>
        public static byte[] ReadBytesAtFile(string savePath, string fileName)
        {
            string filePath = savePath + "/" + fileName;

            // ファイルが存在しているかどうかのチェック
            if(!IsFileExists(filePath))
            {
                // A missing file and a failed read both return null, so callers cannot tell them
                // apart from the result.
                return null;
            }

            byte[] readByte = null;
            try
            {
                // ファイルの読み込み
                readByte = File.ReadAllBytes(filePath);
            }
            catch(Exception e)
            {
                Debug.Log("read failure:" + e.Message);
            }
            return readByte;
        }

        /// <summary>
        /// 特定の場所に存在するファイルを削除
        /// </summary>
        /// <param name="savePath">削除されるファイルパス</param>
        /// <param name="fileName">削除されるファイル名</param>
        public static void DeleteFile(string savePath, string fileName)
        {
            string filePath = savePath + "/" + fileName;

            // ファイルが存在しているかどうかのチェック
            if(!IsFileExists(filePath))
            {
                // Deleting a file that is not there is a no-op rather than an error.
                return;
            }

            try
            {
                File.Delete(filePath);
            }
            catch(Exception e)
            {
                Debug.Log(e.Message);
            }
        }

        /// <summary>
        /// ファイルが存在しているかどうかのチェック
        /// </summary>
        public static bool IsFileExists(string path)
        {
            if(File.Exists(path))
            {
                return true;
            }
            else
            {
                // Logs on every miss, so the read and delete methods log whenever their file is
                // absent.
                Debug.Log("file dose not Exists");
                return false;
            }
        }
    }
}
