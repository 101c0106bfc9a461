/*
 * Keeps a two-level cache of downloaded textures: Texture2D objects in per-category dictionaries
 * in memory, and the raw downloaded bytes plus a text index ("info") file per category under the
 * app's temporary cache folder. Each index file holds entries split by "|" with fields split by
 * ",". The player avatar index holds a single name, width and height. Consumption entries carry an
 * update stamp that callers compare for freshness, and the raid boss, GvE boss and flag categories
 * share one least-recently-used path (FindLruTexture and AddLruTexture) that stamps a last-used
 * time and evicts by it. Enemy backgrounds live only in memory. Find methods fall back from memory
 * to decoding the saved file, and Add methods store the texture in memory and write both the bytes
 * and the rewritten index.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Utils;

namespace GameManager
{
	public class TextureCacheManager
	{
		#region Singleton
		private static TextureCacheManager _instance;
		/// <summary>
		/// Runs once through Instance, loading every on-disk index so later lookups can find
		/// textures saved in earlier sessions; an LRU or consumption list stays null when its index
		/// file is absent or unparsable.
		/// </summary>
		private TextureCacheManager()
		{
			PlayerAvatarCacheDictionary = new Dictionary<string, Texture2D>();
			EnemyBgCacheDictionary = new Dictionary<string, Texture2D>();
			ConsumptionCacheDictionary = new Dictionary<string, Texture2D>();
			RaidBossCacheDictionary = new Dictionary<string, Texture2D>();
			GvEBossCacheDictionary = new Dictionary<string, Texture2D>();
			FlagCacheDictionary = new Dictionary<string, Texture2D>();
			
			PlayerAvatarFileInfo = LoadFileInfo(PlayerAvatarInfoFileName);
			ConsumptionFileInfoList = LoadFileInfos(ConsumptionInfoFileName);
			RaidBossFileInfoList = LoadLruTextureFileInfos(RaidBossInfoFileName);
			GvEBossFileInfoList = LoadLruTextureFileInfos(GvEBossInfoFileName);
			FlagFileInfoList = LoadLruTextureFileInfos(FlagInfoFileName);
		}
		/// <summary>
		/// Created lazily on first access, so the disk reads in the constructor happen at that
		/// moment.
		/// </summary>
		public static TextureCacheManager Instance
		{
			get
			{
				if(_instance == null)
				{
					_instance = new TextureCacheManager();
				}
				return _instance;
			}
		}
		#endregion
		
		/// <summary>
		/// Appended to Application.temporaryCachePath; texture files of every category are written
		/// here under their bare file name, so one name in two categories maps to the same file.
		/// </summary>
		private static readonly string DirectoryPath = "/texture_cache";
		
		private static readonly string PlayerAvatarInfoFileName = "player.info";
		private static readonly string ConsumptionInfoFileName = "consumption.info";
		private static readonly string RaidBossInfoFileName = "raid.info";
		private static readonly string GvEBossInfoFileName = "gveboss.info";
		private static readonly string FlagInfoFileName = "flag.info";
		/// <summary>
		/// An index like "a.png,64,64,100|b.png,32,32,200" holds two entries of name, width, height
		/// and a time value.
		/// </summary>
		private static readonly string ElementSeparator = "|";
		private static readonly string ParamSeparator = ",";
		/// <summary>
		/// Entry caps per LRU category; BgMaxCacheCount instead caps the memory-only background
		/// dictionary, which never evicts.
		/// </summary>
		private static readonly int RaidMaxCacheCount = 3;
		private static readonly int BgMaxCacheCount = 5;
		private static readonly int GvEBossMaxCacheCount = 21;
		private static readonly int FlagMaxCacheCount = 3;
		
		/// <summary>
		/// Keyed by the same file name that is used on disk and in the index lists.
		/// </summary>
		private Dictionary<string, Texture2D> PlayerAvatarCacheDictionary;
		private Dictionary<string, Texture2D> EnemyBgCacheDictionary;
		private Dictionary<string, Texture2D> ConsumptionCacheDictionary;
		private Dictionary<string, Texture2D> RaidBossCacheDictionary;
		private Dictionary<string, Texture2D> GvEBossCacheDictionary;
		private Dictionary<string, Texture2D> FlagCacheDictionary;
		
		private TextureFileInfo PlayerAvatarFileInfo;
		private List<TextureFileInfo> ConsumptionFileInfoList;
		private List<LruTextureFileInfo> RaidBossFileInfoList;
		private List<LruTextureFileInfo> GvEBossFileInfoList;
		private List<LruTextureFileInfo> FlagFileInfoList;
		
		/// <summary>
		/// Only one avatar is kept on disk: if the index names a different file, that older file is
		/// deleted and null is returned so the caller has to download again.
		/// </summary>
		public Texture2D FindPlayerAvatar(string fileName)
		{
			if(PlayerAvatarCacheDictionary.ContainsKey(fileName))
			{
				return PlayerAvatarCacheDictionary[fileName];
			}
			// Re-read on every memory miss so the check below uses what is on disk now.
			PlayerAvatarFileInfo = LoadFileInfo(PlayerAvatarInfoFileName);
			if(fileName != PlayerAvatarFileInfo.Name)
			{
				DeleteTexture(PlayerAvatarFileInfo.Name);
				return null;
			}
			// A zero size from the index falls back to 180 x 180 before the texture is built.
			if(PlayerAvatarFileInfo.Width == 0 || PlayerAvatarFileInfo.Height == 0)
			{
				Debug.Log("textureFileInfo is invalid");
				Debug.Log(string.Format("width: {0} & height: {1}", PlayerAvatarFileInfo.Width, PlayerAvatarFileInfo.Height));
				PlayerAvatarFileInfo.Width = 180;
				PlayerAvatarFileInfo.Height = 180;
			}
			Texture2D tex = CreateTexture(PlayerAvatarFileInfo.Name, 
										  PlayerAvatarFileInfo.Width,
										  PlayerAvatarFileInfo.Height,
										  TextureFormat.RGBA32);
			if(tex == null)
			{
				return null;
			}
			PlayerAvatarCacheDictionary.Add(fileName, tex);
			return tex;
		}
		
		/// <summary>
		/// Memory-only lookup; nothing is ever read from disk for backgrounds.
		/// </summary>
		public Texture2D FindEnemyBg(string fileName)
		{
			if(EnemyBgCacheDictionary.ContainsKey(fileName))
			{
				return EnemyBgCacheDictionary[fileName];
			}
			return null;
		}
		
		/// <summary>
		/// Returns null when the saved copy is older than updatedAt; for example a stored stamp of
		/// 100 with a requested 120 removes that entry from the in-memory list, and a stored 150 is
		/// served.
		/// </summary>
		public Texture2D FindConsumption(string fileName, long updatedAt)
		{
			// The list is reloaded from disk on each call, replacing the in-memory list.
			ConsumptionFileInfoList = LoadFileInfos(ConsumptionInfoFileName);
			if(ConsumptionFileInfoList == null)
			{
				return null;
			}
			// Searches from the end because AddConsumption appends without removing older entries
			// of the same name, so the last match is the newest.
			for(int i = ConsumptionFileInfoList.Count - 1; i >= 0; i--)
			{
				if(ConsumptionFileInfoList[i].Name == fileName)
				{
					// Removal here is only in memory; it reaches disk when the next AddConsumption
					// rewrites the index from this list.
					if(ConsumptionFileInfoList[i].UpdatedAt < updatedAt)
					{
						ConsumptionFileInfoList.RemoveAt(i);
						return null;
					}
					// The memory copy is returned only after the freshness check passed.
					if(ConsumptionCacheDictionary.ContainsKey(fileName))
					{
						return ConsumptionCacheDictionary[fileName];
					}
					Texture2D tex = CreateTexture(ConsumptionFileInfoList[i].Name, 
												  ConsumptionFileInfoList[i].Width,
												  ConsumptionFileInfoList[i].Height,
												  TextureFormat.RGB24);
					if(tex == null)
					{
						Debug.Log("CreateTexture failure");
						ConsumptionFileInfoList.RemoveAt(i);
						return null;
					}
					ConsumptionCacheDictionary.Add(fileName, tex);
					return tex;
				}
			}
			
			return null;
		}
		/// <summary>
		/// A null list means no index was loaded or created yet, so there is nothing to find.
		/// </summary>
		public Texture2D FindRaidBoss(string fileName)
		{
			if(RaidBossFileInfoList == null)
			{
				return null;
			}
			return FindLruTexture(fileName, RaidBossInfoFileName, RaidBossFileInfoList, RaidBossCacheDictionary);
		}
		
		public Texture2D FindGvEBoss(string fileName)
		{
			if(GvEBossFileInfoList == null)
			{
				return null;
			}
			return FindLruTexture(fileName, GvEBossInfoFileName, GvEBossFileInfoList, GvEBossCacheDictionary);
		}
		
		public Texture2D FindFlag(string fileName)
		{
			if(FlagFileInfoList == null)
			{
				return null;
			}
			return FindLruTexture(fileName, FlagInfoFileName, FlagFileInfoList, FlagCacheDictionary);
		}
		
		/// <summary>
		/// A name already in memory short-circuits without touching disk.
		/// </summary>
		public Texture2D AddPlayerAvatar(string fileName, WWW www)
		{
			if(PlayerAvatarCacheDictionary.ContainsKey(fileName))
			{
				return PlayerAvatarCacheDictionary[fileName];
			}
			// Each read of www.texture makes a new Texture2D, so it is read once.
			Texture2D tex = www.texture;
			if(tex.width == 0 || tex.height == 0)
			{
				Debug.Log("textureFileInfo is invalid");
				tex.width = 180;
				tex.height = 180;
			}
			// Builds the single-entry index "name,width,height" that LoadFileInfo later parses.
			string saveInfoStr = fileName + ParamSeparator + tex.width + ParamSeparator + tex.height;
			saveInfoStr = saveInfoStr.TrimEnd(ElementSeparator.ToCharArray());
			if(SaveTextureAndInfo(fileName, PlayerAvatarInfoFileName, www, tex, saveInfoStr))
			{
				PlayerAvatarCacheDictionary.Add(fileName, tex);
				return tex;
			}
			return null;
		}
		
		/// <summary>
		/// Returns false both when five backgrounds are already held and when the name is already
		/// present; nothing is evicted to make room.
		/// </summary>
		public bool AddEnemyBg(string fileName, WWW www)
		{
			if(EnemyBgCacheDictionary.Count >= BgMaxCacheCount)
			{
				return false;
			}
			if(EnemyBgCacheDictionary.ContainsKey(fileName))
			{
				return false;
			}
			EnemyBgCacheDictionary.Add(fileName, www.texture);
			return true;
		}
		
		/// <summary>
		/// Always appends a new index entry, even for a name already listed; FindConsumption's
		/// backward search then prefers this newest one.
		/// </summary>
		public bool AddConsumption(string fileName, WWW www, long updatedAt)
		{
			// A texture already in memory is replaced by the newer download.
			Texture2D tex = www.texture;
			ConsumptionCacheDictionary[fileName] = tex;
			
			if(ConsumptionFileInfoList == null)
			{
				ConsumptionFileInfoList = new List<TextureFileInfo>();
			}
			ConsumptionFileInfoList.Add(new TextureFileInfo(fileName, tex.width, tex.height, updatedAt));
			
			string saveInfoStr = string.Empty;
			// Every entry is rewritten, so the index file always mirrors the whole in-memory list;
			// the trailing "|" is trimmed afterwards.
			foreach(TextureFileInfo fileInfo in ConsumptionFileInfoList)
			{
				string saveMiniInfoStr = fileInfo.Name + ParamSeparator + fileInfo.Width + ParamSeparator + fileInfo.Height + ParamSeparator + fileInfo.UpdatedAt;
				saveInfoStr += saveMiniInfoStr + ElementSeparator;
			}
			saveInfoStr = saveInfoStr.TrimEnd(ElementSeparator.ToCharArray());
			
			return SaveTextureAndInfo(fileName, ConsumptionInfoFileName, www, tex, saveInfoStr);
		}
		
		/// <summary>
		/// Creates the list when no index existed at startup, so the first add starts a fresh
		/// index.
		/// </summary>
		public bool AddRaidBossTexture(string fileName, WWW www)
		{
			if(RaidBossFileInfoList == null)
			{
				RaidBossFileInfoList = new List<LruTextureFileInfo>();
			}
			return AddLruTexture(fileName, www, RaidMaxCacheCount, RaidBossInfoFileName, RaidBossFileInfoList, RaidBossCacheDictionary);
		}
		
		public bool AddGvEBossTexture(string fileName, WWW www)
		{
			if(GvEBossFileInfoList == null)
			{
				GvEBossFileInfoList = new List<LruTextureFileInfo>();
			}
			return AddLruTexture(fileName, www, GvEBossMaxCacheCount, GvEBossInfoFileName, GvEBossFileInfoList, GvEBossCacheDictionary);
		}
		
		public bool AddFlagTexture(string fileName, WWW www)
		{
			if(FlagFileInfoList == null)
			{
				FlagFileInfoList = new List<LruTextureFileInfo>();
			}
			return AddLruTexture(fileName, www, FlagMaxCacheCount, FlagInfoFileName, FlagFileInfoList, FlagCacheDictionary);
		}
		
		/// <summary>
		/// Writes the index first and the texture bytes second, returning false at the first failed
		/// write; the stored bytes are the downloaded encoded image, not the decoded pixels.
		/// </summary>
		private bool SaveTextureAndInfo(string texFileName, string infoFileName, WWW www, Texture2D tex, string saveInfoStr)
		{
			// save info
			byte[] saveInfoBytes = Encoding.UTF8.GetBytes(saveInfoStr);
			string path = Application.temporaryCachePath + DirectoryPath;
		    if(!IO.WriteBytesAtFile(saveInfoBytes, path, infoFileName))
			{
				return false;
			}
			
			// save texture
			if(!IO.WriteBytesAtFile(www.bytes, path, texFileName))
			{
				return false;
			}
			
			PlayerAvatarFileInfo.Name = texFileName;
			PlayerAvatarFileInfo.Width = tex.width;
			PlayerAvatarFileInfo.Height = tex.height;
			
			return true;
		}
		
		private static bool SaveLruTexture(string texFileName, WWW www)
		{
			string path = Application.temporaryCachePath + DirectoryPath;
		    if(!IO.WriteBytesAtFile(www.bytes, path, texFileName))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Serializes the whole list as name,width,height,lastUsedAt entries and overwrites the
		/// category's index file.
		/// </summary>
		private static bool SaveLruTextureInfo( List<LruTextureFileInfo> lruTexFileInfoList, string saveFileName)
		{
			// save info
			string saveInfoStr = string.Empty;
			foreach(LruTextureFileInfo fileInfo in lruTexFileInfoList)
			{
				string saveMiniInfoStr = fileInfo.Name + ParamSeparator + fileInfo.Width + ParamSeparator + fileInfo.Height + ParamSeparator + fileInfo.LastUsedAt;
				saveInfoStr += saveMiniInfoStr + ElementSeparator;
			}
			saveInfoStr = saveInfoStr.TrimEnd(ElementSeparator.ToCharArray());
			byte[] saveInfoBytes = Encoding.UTF8.GetBytes(saveInfoStr);
			string path = Application.temporaryCachePath + DirectoryPath;
		    if(!IO.WriteBytesAtFile(saveInfoBytes, path, saveFileName))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// A missing file or any parse error yields a default TextureFileInfo instead of null; the
		/// time field is set to 0 because the avatar index stores none.
		/// </summary>
		private static TextureFileInfo LoadFileInfo(string fileName)
		{
			string path = Application.temporaryCachePath + DirectoryPath;
			byte[] loadBytes = IO.ReadBytesAtFile(path, fileName);
			if(loadBytes == null)
			{
				return new TextureFileInfo();
			}
			TextureFileInfo textureInfo;
			try
			{
				string loadInfoStr = Encoding.UTF8.GetString(loadBytes);
				string[] loadInfoParams = loadInfoStr.Split(new string[] {ParamSeparator}, StringSplitOptions.RemoveEmptyEntries);
				textureInfo = new TextureFileInfo(loadInfoParams[0],
												  int.Parse(loadInfoParams[1]),
												  int.Parse(loadInfoParams[2]), 0);
			}
			catch(Exception ex)
			{
				textureInfo = new TextureFileInfo();
				Debug.Log("LoadFileInfos failure: " + ex.Message);
			}
			return textureInfo;
		}
		
		/// <summary>
		/// Returns null for a missing file, and also if any single entry fails to parse, discarding
		/// the entries read before it.
		/// </summary>
		private static List<TextureFileInfo> LoadFileInfos(string fileName)
		{
			string path = Application.temporaryCachePath + DirectoryPath;
			byte[] loadBytes = IO.ReadBytesAtFile(path, fileName);
			if(loadBytes == null)
			{
				return null;
			}
			List<TextureFileInfo> textureFileInfoList = new List<TextureFileInfo>();
			try
			{
				string loadInfoStr = Encoding.UTF8.GetString(loadBytes);
				string[] loadInfoList = loadInfoStr.Split(new string[] {ElementSeparator}, StringSplitOptions.RemoveEmptyEntries);
				foreach(string loadMiniInfoStr in loadInfoList)
				{
					string[] loadInfoParams = loadMiniInfoStr.Split(new string[] {ParamSeparator}, StringSplitOptions.RemoveEmptyEntries);
					TextureFileInfo textureInfo = new TextureFileInfo(loadInfoParams[0],
																      int.Parse(loadInfoParams[1]),
																      int.Parse(loadInfoParams[2]),
																      long.Parse(loadInfoParams[3]));
					textureFileInfoList.Add(textureInfo);
				}
			}
			catch(Exception ex)
			{
				textureFileInfoList = null;
				Debug.Log("LoadFileInfos failure: " + ex.Message);
			}
			return textureFileInfoList;
		}
		
		/// <summary>
		/// Same all-or-nothing parsing as LoadFileInfos, but the fourth field is the last-used time
		/// and failures are logged as errors.
		/// </summary>
		private static List<LruTextureFileInfo> LoadLruTextureFileInfos(string infoFileName)
		{
			string path = Application.temporaryCachePath + DirectoryPath;
			byte[] loadBytes = IO.ReadBytesAtFile(path, infoFileName);
			if(loadBytes == null)
			{
				return null;
			}
			
			List<LruTextureFileInfo> lruFileInfoList = new List<LruTextureFileInfo>();
			try
			{
				string loadInfoStr = Encoding.UTF8.GetString(loadBytes);
				string[] loadInfoList = loadInfoStr.Split(new string[] {ElementSeparator}, StringSplitOptions.RemoveEmptyEntries);
				foreach(string loadMiniInfoStr in loadInfoList)
				{
					string[] loadInfoParams = loadMiniInfoStr.Split(new string[] {ParamSeparator}, StringSplitOptions.RemoveEmptyEntries);
					LruTextureFileInfo fileInfo = new LruTextureFileInfo(loadInfoParams[0],
																	     int.Parse(loadInfoParams[1]),
																	     int.Parse(loadInfoParams[2]),
																      	 long.Parse(loadInfoParams[3]));
					lruFileInfoList.Add(fileInfo);
				}
			}
			catch(Exception ex)
			{
				lruFileInfoList = null;
				Debug.LogError("LoadLruTextureFileInfos failure: " + ex.Message);
			}
			return lruFileInfoList;
		}
		
		/// <summary>
		/// Returns null if the file is missing or cannot be decoded.
		/// </summary>
		private static Texture2D CreateTexture(string fileName, int width, int height, TextureFormat format)
		{
			string path = Application.temporaryCachePath + DirectoryPath;
			byte[] loadBytes = IO.ReadBytesAtFile(path, fileName);
			if(loadBytes == null)
			{
				return null;
			}
			//texture.Apply();のときに"Texture image data is not available for..."というログを吐くのを防ぐためにfalseを指定。
			Texture2D tex = new Texture2D(width, height, format, false);
			// LoadImage decodes the stored PNG or JPG bytes and resizes the texture to the image's
			// own size, so width and height here are only the initial size.
			if(!tex.LoadImage(loadBytes))
			{
				return null;
			}
			return tex;
		}
		
		private static void DeleteTexture(string fileName)
		{
			string path = Application.temporaryCachePath + DirectoryPath;
			IO.DeleteFile(path, fileName);
		}
		
		/// <summary>
		/// When the list is at cacheMax, one entry is evicted before adding, so a list at the cap
		/// stays at the cap; for raid bosses with 3 entries, one is dropped and the new one makes 3
		/// again.
		/// </summary>
		private static bool AddLruTexture(string fileName, WWW www, int cacheMax, string infoFileName, 
										  List<LruTextureFileInfo> texFileInfoList, 
										  Dictionary<string, Texture2D> texCacheDict)
		{
			if(texFileInfoList == null)
			{
				return false;
			}
			if(texFileInfoList.Count >= cacheMax)
			{
				try
				{
					// 最終使用時刻の一番古いファイルを削除
					texFileInfoList.Sort(delegate(LruTextureFileInfo a, LruTextureFileInfo b)
			            {
							return (int)a.LastUsedAt - (int)b.LastUsedAt;
						});
						
					LruTextureFileInfo fileInfo = texFileInfoList[0];
					string deleteFileName = fileInfo.Name;
					// Eviction clears the entry from memory, the index list and disk so the three
					// stay in step.
					texCacheDict.Remove(deleteFileName);
					texFileInfoList.RemoveAt(0);
					DeleteTexture(deleteFileName);
				}
				catch (Exception ex)
				{
					Debug.LogError("AddLruTexture failure: " + ex.Message);
					return false;
				}
			}
			
			Texture2D tex = www.texture;
			// Dictionary.Add throws if the name is already cached, so callers should add only
			// names not found by the matching Find method.
			texCacheDict.Add(fileName, tex);
			texFileInfoList.Add(new LruTextureFileInfo(fileName,
												       tex.width, 
												       tex.height, 
												       TimeUtil.CurrentTime()));
			
			// The texture file is written before the index, so the index is not rewritten when the
			// texture write fails.
			if(!SaveLruTexture(fileName, www))
			{
				return false;
			}
			return SaveLruTextureInfo(texFileInfoList, infoFileName);
		}
		
		/// <summary>
		/// A hit refreshes the entry's last-used time and rewrites the index, even when the texture
		/// is served from memory, which keeps it away from eviction.
		/// </summary>
		private static Texture2D FindLruTexture(string texFileName, string infoFileName,
												List<LruTextureFileInfo> texFileInfoList,
												Dictionary<string, Texture2D> texCacheDict)
		{
			if(texFileInfoList == null || texCacheDict == null)
			{
				return null;
			}
			
			for(int i = 0; i < texFileInfoList.Count; i++)
			{
				if(texFileInfoList[i].Name != texFileName)
				{
					continue;
				}
				
				LruTextureFileInfo fileInfo = texFileInfoList[i];
				// 上書き保存回避
				fileInfo.LastUsedAt = TimeUtil.CurrentTime();
				// The updated copy is stored back into the list so the saved index and later sorts
				// see the new time.
				texFileInfoList[i] = fileInfo;
				SaveLruTextureInfo(texFileInfoList, infoFileName);
		
				if(texCacheDict.ContainsKey(texFileName))
				{
					return texCacheDict[texFileName];
				}
				
				Texture2D tex = CreateTexture(fileInfo.Name, 
											  fileInfo.Width,
											  fileInfo.Height,
											  TextureFormat.RGBA32);
				if(tex == null)
				{
					Debug.LogError("create lru texture failure");
					// A file that cannot be decoded is dropped from the list; the index on disk
					// loses it only when the list is saved again.
					texFileInfoList.RemoveAt(i);
					return null;
				}
				texCacheDict.Add(texFileName, tex);
				return tex;
			}
			
			return null;
		}
	}
}
