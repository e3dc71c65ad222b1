/*
 * Reads and writes savegame files under the persistent data path on a background thread, and loads
 * game assets from Resources by folder prefix. Callers queue saves and loads; the IO thread
 * started in OnAwake takes at most one request per pass, saves before loads, and moves each
 * finished load into a list that OnUpdate drains on the main thread, calling the listeners there.
 * A save file holds the marker bytes S, N, X, version byte 0, compression and encryption flags,
 * the IV and salt when encrypted, then the payload length and payload. Saving gzip-compresses and
 * then AES-encrypts; loading undoes the steps in reverse order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Threading;

using UnityEngine;

[Manager("Data Manager")]
public sealed class SGDataManager : BaseManager<SGDataManager>
{
	//very basic
	//Content in Bolt read/write can be handled in Bolt,
	//just call compress/encrypt/decrypt/decompress yourself
	public class LoadRequest
	{
		/// <summary>
		/// OnFinished and AdditionalData are parallel lists: AddListener appends to both, and
		/// OnUpdate pairs the callback at index i with the data at index i.
		/// </summary>
		public List<Action<string, MemoryStream, object, bool>> OnFinished;

		public MemoryStream ResultData;
		public string RelPath;
		public string CryptoKey;
		public List<object> AdditionalData;

		public LoadRequest(string relPath, string cryptoKey)
		{
			RelPath = relPath;
			CryptoKey = cryptoKey;

			OnFinished = new List<Action<string, MemoryStream, object, bool>>();
			AdditionalData = new List<object>();
		}

		public void AddListener(Action<string, MemoryStream, object, bool> finished, object additionalData)
		{
			OnFinished.Add(finished);
			AdditionalData.Add(additionalData);
		}
	}

	/// <summary>
	/// Holds the caller's MemoryStream itself rather than a copy until the IO thread writes it, so
	/// the caller must not change or reuse that stream in the meantime.
	/// </summary>
	public class SaveRequest
	{
		public MemoryStream Data;
		public string RelPath;
		public bool Compress;
		public string CryptoKey;

		public SaveRequest(string relPath, string cryptoKey, bool compress,
		                   MemoryStream data)
		{
			RelPath = relPath;
			CryptoKey = cryptoKey;
			Compress = compress;
			Data = data;
		}
	}

	/// <summary>
	/// The member name becomes a folder in the dungeon prefab path built by
	/// LoadPrefabBiomesDungeon.
	/// </summary>
	public enum EBiomeDungeonSubtype
	{
		Rooms,
		Tiles
	}

	/// <summary>
	/// Static and set in OnAwake; every savegame path is BasePath + "/" + the relative file.
	/// </summary>
	private static string BasePath;

	private List<LoadRequest> m_loadRequests;
	private List<SaveRequest> m_saveRequests;
	private List<LoadRequest> m_finishedLoadRequests;

	private Thread m_IOThread;
	private volatile bool m_IOThreadActive;

	public SGDataManager() {}

	// some base loads (not used that often)
	//====================
	public TextAsset LoadData(string key)
	{
		return Resources.Load<TextAsset>(CGlobals.ASSET_DATA + key);
	}
	//====================

	public bool LoadSavegameDataAsync(string relfile, object cryptokey, Action<string, MemoryStream, object, bool> finished, object additionalData)
	{
		// Returns false without queueing when the file does not exist yet, so no listener is
		// called for that request.
		if (!HasSavegameData(relfile))
			return false;

		lock (m_loadRequests)
		{
			LoadRequest request = null;
			// A pending request for the same path is reused so one read serves all its listeners;
			// in that case the key passed here is ignored and the first caller's key is used.
			foreach (LoadRequest r in m_loadRequests)
				if (r.RelPath == relfile)
				{
					request = r;
					break;
				}

			if (request == null)
			{
				request = new LoadRequest(relfile, cryptokey != null ? cryptokey.ToString() : null);
				m_loadRequests.Add(request);
			}

			request.AddListener(finished, additionalData);
		}

		return true;
	}

	public void SaveSavegameDataAsync(string relfile, bool compress, object cryptokey, MemoryStream ms)
	{
		// Saves are taken in the order they were queued by a single thread, so the last queued
		// save of a path that succeeds is the one left on disk.
		lock (m_saveRequests)
			m_saveRequests.Add(new SaveRequest(relfile, cryptokey != null ? cryptokey.ToString() : null, compress, ms));
	}

	public void IOThread()
	{
		bool saveStateDone = false;
		while (m_IOThreadActive)
		{
			// Reset on every pass, so the save check always runs and a load is only taken on a
			// pass that found no save.
			saveStateDone = false;

			if (!saveStateDone)
			{
				SaveRequest request = null;
				lock (m_saveRequests)
					if (m_saveRequests.Count > 0)
					{
						request = m_saveRequests[0];
						m_saveRequests.RemoveAt(0);
					}

				if (request != null)
				{
					saveStateDone = true;
					try
					{
						// A failed save is logged and dropped; it is not retried.
						SaveSavegameData(request.RelPath, request.Compress, request.CryptoKey, request.Data);
					}
					catch (Exception e)
					{
						Debug.LogError("Could not save " + request.RelPath + ": " + e.Message);
					}
				}
			}

			if (!saveStateDone)
			{
				LoadRequest request = null;
				lock (m_loadRequests)
					if (m_loadRequests.Count > 0)
					{
						request = m_loadRequests[0];
						m_loadRequests.RemoveAt(0);
					}

				if (request != null)
				{
					saveStateDone = true;
					try
					{
						request.ResultData = LoadSavegameData(request.RelPath, request.CryptoKey);
					}
					catch (Exception e)
					{
						// The listeners still get called, with no data.
						Debug.LogError("Could not load " + request.RelPath + ": " + e.Message);
					}

					// Requests for this path that arrived while the file was read were queued as
					// new entries because this one had already left the queue; the loop below
					// finishes them with the same data.
					lock (m_finishedLoadRequests)
						m_finishedLoadRequests.Add(request);

					//go through every following load request with same relpath
					//could be optimised by checking if the preceding and following ones are the same
					lock (m_loadRequests)
						for (int i = 0; i < m_loadRequests.Count; i++)
							if (m_loadRequests[i].RelPath == request.RelPath)
							{
								m_loadRequests[i].ResultData = request.ResultData; // no need to read it twice
								lock (m_finishedLoadRequests)
									m_finishedLoadRequests.Add(m_loadRequests[i]);

								// RemoveAt(i--) steps the index back so the element that slides
								// into slot i is checked too.
								m_loadRequests.RemoveAt(i--);
							}
				}
			}

			// Sleeps 1 ms after handling a request so queued work drains quickly, and 50 ms when
			// both queues were empty.
			Thread.Sleep(saveStateDone ? 1 : 50);
		}
	}

	public override void OnAwake()
	{
		BasePath = Application.persistentDataPath;
		// The lists are created before the thread starts because the thread reads them at once;
		// the other request methods also need OnAwake to have run.
		m_loadRequests = new List<LoadRequest>();
		m_saveRequests = new List<SaveRequest>();
		m_finishedLoadRequests = new List<LoadRequest>();

		m_IOThreadActive = true;
		m_IOThread = new Thread(new ThreadStart(IOThread));
		m_IOThread.Start();
	}

	public override void OnDestroy()
	{
		// The loop checks the flag once per pass, so Join waits for the current request and sleep
		// to end; requests still queued then are not processed.
		m_IOThreadActive = false;
		m_IOThread.Join();
	}

	public override void OnUpdate()
	{
		// Callbacks run here on the main thread while the finished list is locked; a callback that
		// blocks delays the worker when it hands over its next result. Each listener reads its own copy.
		lock (m_finishedLoadRequests)
		{
			if (m_finishedLoadRequests.Count > 0)
			{
				foreach (LoadRequest request in m_finishedLoadRequests)
				{
					for (int i = 0; i < request.OnFinished.Count; i++)
					{
						// The index also selects the matching AdditionalData entry, and only index
						// 0 gets true as the last argument; skipping a null callback does not
						// shift that pairing.
						if (request.OnFinished[i] != null)
							request.OnFinished[i].Invoke(request.RelPath, request.ResultData == null ? null : new MemoryStream(request.ResultData.ToArray()), request.AdditionalData[i], i == 0);
					}
				}
				m_finishedLoadRequests.Clear();
			}
		}
	}

	public MemoryStream LoadSavegameData(string relfile, object cryptokey)
	{
		try
		{
			// Only CryptographicException is handled here, turning a wrong key or damaged cipher
			// data into null; other errors propagate, and in the IO thread they are caught and
			// logged.
			return LoadDataFromFile(BasePath + "/" + relfile, cryptokey);
		}
		catch (System.Security.Cryptography.CryptographicException)
		{
			Debug.LogError("Encrypted file (" + relfile + ") is corrupted. :(");
		}

		return null;
	}

	private MemoryStream LoadDataFromFile(string path, object cryptokey)
	{
		if (!internHasSavegameData(path))
			return null;

		FileStream filestream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read);
		MemoryStream ms1 = new MemoryStream();
		CUtils.CopyStream(filestream, ms1, new byte[4096]);
		filestream.Close();
		ms1.Position = 0;

		// Four bytes is the least that can hold the three marker bytes and the version byte read
		// next.
		if (ms1.Length < 4)
		{
			Debug.LogError("Savegame-Data is too short. [" + ms1.Length + "]");
			return null;
		}

		byte m1 = CUtils.ReadFromStreamByte(ms1);
		byte m2 = CUtils.ReadFromStreamByte(ms1);
		byte m3 = CUtils.ReadFromStreamByte(ms1);
		if (m1 != 'S' || m2 != 'N' || m3 != 'X')
		{
			Debug.LogError("Savegame-Data has wrong format.");
			return null;
		}

		byte version = CUtils.ReadFromStreamByte(ms1);
		if (version != 0)
		{
			Debug.LogError("Savegame-Data has wrong version id.");
			return null;
		}

		bool toDecrypt, toDecompress;
		// Fields are read in the order SaveDataToFile writes them: compression flag, encryption
		// flag, IV and salt only when encrypted, then the payload length.
		toDecompress = CUtils.ReadFromStreamBool(ms1);
		toDecrypt = CUtils.ReadFromStreamBool(ms1);
		byte[] iv = null;
		byte[] salt = null;
		if (toDecrypt)
		{
			iv = CUtils.ReadFromStreamByteArray(ms1);
			salt = CUtils.ReadFromStreamByteArray(ms1);
		}

		if (toDecrypt && cryptokey == null)
		{
			Debug.LogError("Tried to read encrypted data without a key.");
			return null;
		}

		long length = CUtils.ReadFromStreamLong(ms1);
		MemoryStream ms2 = new MemoryStream();
		// Copies exactly the stored payload length into its own stream, which decryption and
		// decompression then read from position 0.
		CUtils.CopyStream(ms1, ms2, new byte[4096], length);

		ms2.Position = 0;
		// The salt stored in the file re-derives the same key from the password; decryption comes
		// before decompression because saving compressed first.
		MemoryStream ms3 = toDecrypt ? decryptStream(ms2, getCryptoKey(cryptokey.ToString(), salt), iv) : ms2;

		ms3.Position = 0;
		MemoryStream ms4 = toDecompress ? decompressStream(ms3) : ms3;

		ms4.Position = 0;
		return ms4;
	}

	public void SaveSavegameData(string relfile, bool compress, object cryptokey, MemoryStream ms)
	{
		SaveDataToFile(BasePath + "/" + relfile, compress, cryptokey, ms);
	}
	private void SaveDataToFile(string path, bool compress, object cryptokey, MemoryStream ms)
	{
		// SaveSavegameData always puts a "/" in the path, so the directory is everything before
		// the last one; for BasePath + "/saves/slot1.dat" it is BasePath + "/saves".
		string dir = path.Substring(0, path.LastIndexOf("/"));
		if (!Directory.Exists(dir))
		{
			Directory.CreateDirectory(dir);
		}

		ms.Position = 0;
		// Compression runs before encryption because encrypted bytes look random and gzip could
		// not shrink them.
		MemoryStream ms1 = compress ? compressStream(ms) : ms;

		ms1.Position = 0;
		bool toEncrypt = !(cryptokey == null);
		byte[] iv = null;
		byte[] salt = null;
		// A new random salt and IV are made on every save and written to the header, so the same
		// data and password give different files.
		MemoryStream ms2 = toEncrypt ? encryptStream(ms1, getCryptoKeyWithSalt(cryptokey.ToString(), out salt), out iv) : ms1;

		ms2.Position = 0;
		MemoryStream ms3 = new MemoryStream();
		CUtils.WriteToStream(ms3, (byte)'S');
		CUtils.WriteToStream(ms3, (byte)'N');
		CUtils.WriteToStream(ms3, (byte)'X');
		CUtils.WriteToStream(ms3, (byte)0); //version
		CUtils.WriteToStream(ms3, compress);
		CUtils.WriteToStream(ms3, toEncrypt);
		if (toEncrypt)
		{
			CUtils.WriteToStream(ms3, iv);
			CUtils.WriteToStream(ms3, salt);
		}
		ms2.Position = 0;
		CUtils.WriteToStream(ms3, ms2.Length);
		CUtils.CopyStream(ms2, ms3, new byte[4069]);

		// The whole file is built in memory first; FileMode.Create replaces any existing file of
		// that name.
		FileStream filestream = new FileStream(path, FileMode.Create, FileAccess.Write);
		ms3.Position = 0;
		CUtils.CopyStream(ms3, filestream, new byte[4096]);
		filestream.Close();
	}

	public bool HasSavegameData(string relfile)
	{
		return internHasSavegameData(BasePath + "/" + relfile);
	}

	private bool internHasSavegameData(string path)
	{
		return File.Exists(path);
	}

	public void DeleteSavegameData(string relfile)
	{
		internDeleteSavegameData(BasePath + "/" + relfile);
	}

	private void internDeleteSavegameData(string path)
	{
		File.Delete(path);
	}

	public void MoveSavegameData(string relfile, string reltarget, bool shouldOverride)
	{
		internMoveSavegameData(BasePath + "/" + relfile, BasePath + "/" + reltarget, shouldOverride);
	}

	private void internMoveSavegameData(string path, string target, bool shouldOverride)
	{
		if (!File.Exists(path))
			return;

		// When the target exists and shouldOverride is false, nothing happens and no error is
		// reported, as when the source is missing.
		if (File.Exists(target))
		{
			if (!shouldOverride)
				return;

			File.Delete(target);
		}

		File.Move(path, target);
	}

	public GameObject LoadDebug(string key)
	{
		return internLoadPrefab(CGlobals.ASSET_DEBUG + key);
	}

	public AudioClip LoadAudioBGM(string key)
	{
		return internLoadAudio(CGlobals.ASSET_AUDIO_BGM + key);
	}

	public AudioClip LoadAudioSE(string key)
	{
		return internLoadAudio(CGlobals.ASSET_AUDIO_SE + key);
	}

	public GameObject LoadPrefabEffects(string key)
	{
		return internLoadPrefab(CGlobals.ASSET_PREFAB_EFFECTS + key);
	}

	public GameObject LoadPrefabEntities(string key)
	{
		return internLoadPrefab(CGlobals.ASSET_PREFAB_ENTITIES + key);
	}

	public GameObject LoadPrefabNPCs(string key)
	{
		return internLoadPrefab(CGlobals.ASSET_PREFAB_NPCS + key);
	}

	public GameObject LoadPrefabObjects(string key)
	{
		return internLoadPrefab(CGlobals.ASSET_PREFAB_OBJECTS + key);
	}

	public GameObject LoadPrefabPlayers(string key)
	{
		return internLoadPrefab(CGlobals.ASSET_PREFAB_PLAYERS + key);
	}

	public GameObject LoadPrefabBiomesOverworld(EBiomes biomType, string key)
	{
		return internLoadPrefab(CGlobals.ASSET_PREFAB_BIOMES_OVERWORLD + biomType.ToString() + "/" + key);
	}

	public GameObject LoadPrefabBiomesDungeon(EBiomes biomType, EBiomeDungeonSubtype subtype, string key)
	{
		// For Jungle, Rooms and key "Hut" the path is the dungeon prefix + "Jungle/Rooms/Hut".
		return internLoadPrefab(CGlobals.ASSET_PREFAB_BIOMES_DUNGEON + biomType.ToString() + "/" + subtype.ToString() + "/" + key);
	}

	public GameObject LoadPrefabUI(string key)
	{
		return internLoadPrefab(CGlobals.ASSET_PREFAB_UI + key);
	}

	public GameObject LoadPrefabUITooltip(string key)
	{
		return internLoadPrefab(CGlobals.ASSET_PREFAB_UI_TOOLTIP + key);
	}

	public GameObject LoadPrefabUIMap(string key)
	{
		return internLoadPrefab(CGlobals.ASSET_PREFAB_UI_MAP + key);
	}

	public GameObject LoadPrefabItem(string key)
	{
		return internLoadPrefab(CGlobals.ASSET_PREFAB_ITEMS + key);
	}

	public GameObject LoadPrefabItemGeneric(string key)
	{
		return LoadPrefabItem("Generic/" + key);
	}

	public GameObject LoadPrefabEquipment(string key, EEquipmentSlot slot)
	{
		return internLoadPrefab(CGlobals.ASSET_PREFAB_ITEMS + getSlotText(slot) + "/" + key);
	}

	public Sprite LoadIcon(string key)
	{
		return internLoadIcon(CGlobals.ASSET_ICONS + key);
	}

	public Sprite LoadIconItem(string key)
	{
		return internLoadIcon(CGlobals.ASSET_ICONS_ITEMS + key);
	}

	public Sprite LoadIconEquipment(string key, EEquipmentSlot slot)
	{
		return internLoadIcon(CGlobals.ASSET_ICONS_EQUIPMENT + getSlotText(slot) + "/" + key);
	}

	public Sprite LoadIconSkill(string key)
	{
		return internLoadIcon(CGlobals.ASSET_PREFAB_ICONS_SKILLS + key);
	}

	static byte[] getCryptoKey(string pw, byte[] salt)
	{
		// PBKDF2 with 4116 iterations and 32 output bytes, an AES-256 key; the count and length
		// must match getCryptoKeyWithSalt or saved files cannot be decrypted.
		Rfc2898DeriveBytes k1 = new Rfc2898DeriveBytes(pw, salt, 4116);
		return k1.GetBytes(32);
	}
	static byte[] getCryptoKeyWithSalt(string pw, out byte[] salt)
	{
		// Generates a random 16-byte salt and hands it back so it can be stored in the file
		// header.
		Rfc2898DeriveBytes k1 = new Rfc2898DeriveBytes(pw, 16, 4116);
		salt = k1.Salt;
		return k1.GetBytes(32);
	}

	private AudioClip internLoadAudio(string key)
	{
		return Resources.Load<AudioClip>(key);
	}

	private GameObject internLoadPrefab(string key)
	{
		// Resources.Load returns null when nothing of that type is at the path, and each loader
		// here passes that null on.
		return Resources.Load<GameObject>(key);
	}

	private Sprite internLoadIcon(string key)
	{
		return Resources.Load<Sprite>(key);
	}

	private string getSlotText(EEquipmentSlot slot)
	{
		// Ring2 reuses Ring's folder name so both ring slots load from the same Ring folder; other
		// slots use their own enum name.
		return slot != EEquipmentSlot.Ring2 ? slot.ToString() : getSlotText(EEquipmentSlot.Ring);
	}

	#region Helper to del 
	private MemoryStream compressStream(MemoryStream ms)
	{
		MemoryStream ms2 = new MemoryStream();
		// leaveOpen is true so ms2 stays usable after the GZipStream is disposed; disposing writes
		// the final gzip data, which is why ms2 is returned only after the using block.
		using (GZipStream stream = new GZipStream(ms2, CompressionMode.Compress, true))
		{
			CUtils.CopyStream(ms, stream, new byte[4096]);
		}
		return ms2;
	}

	private MemoryStream decompressStream(MemoryStream ms)
	{
		MemoryStream ms2 = new MemoryStream();
		using (GZipStream stream = new GZipStream(ms, CompressionMode.Decompress, true))
		{
			CUtils.CopyStream(stream, ms2, new byte[4096]);
		}
		return ms2;
	}

	private MemoryStream encryptStream(MemoryStream ms, byte[] password, out byte[] IV)
	{
		byte[] result;
		using (MemoryStream ms1 = new MemoryStream())
		{
			using (AesManaged aes = new AesManaged())
			{
				aes.Key = password;
				aes.GenerateIV();

				aes.Padding = PaddingMode.PKCS7;
				aes.Mode = CipherMode.CBC;

				IV = aes.IV;

				ICryptoTransform crypto = aes.CreateEncryptor(aes.Key, aes.IV);

				// Disposing the CryptoStream writes the last padded block, so ms1 is read only
				// after this using block ends.
				using (CryptoStream stream = new CryptoStream(ms1, crypto, CryptoStreamMode.Write))
				{
					CUtils.CopyStream(ms, stream, new byte[4096]);
				}
				result = ms1.ToArray();
			}
		}

		return new MemoryStream(result);
	}

	private MemoryStream decryptStream(MemoryStream ms, byte[] password, byte[] IV)
	{
		byte[] result;
		using (MemoryStream ms1 = new MemoryStream())
		{
			using (AesManaged aes = new AesManaged())
			{
				aes.Key = password;
				aes.IV = IV;

				aes.Padding = PaddingMode.PKCS7;
				aes.Mode = CipherMode.CBC;

				ICryptoTransform crypto = aes.CreateDecryptor(aes.Key, aes.IV);

				// With a wrong key or damaged data the PKCS7 padding check usually fails and
				// throws CryptographicException, which LoadSavegameData turns into null.
				using (CryptoStream stream = new CryptoStream(ms, crypto, CryptoStreamMode.Read))
				{
					CUtils.CopyStream(stream, ms1, new byte[4096]);
				}

				result = ms1.ToArray();
			}
		}

		return new MemoryStream(result);
	}

	#endregion
}
