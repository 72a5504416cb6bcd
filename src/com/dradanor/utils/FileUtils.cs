/*
 * File helpers for the app's data, all under Application.persistentDataPath. A folder name may be
 * given with or without a leading "/". Records (one object, or a text) are saved as JSON through
 * JsonUtility, AES-encrypted unless the caller says not to; lists of serializable items are saved
 * as plain JSON. Every call answers false, or leaves the caller's data alone, when the file is
 * missing or cannot be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace com.dradanor.utils
{
	public static class FileUtils
	{
		/// <summary>
		/// Used when a record is encrypted and the caller gives no key of its own.
		/// </summary>
		private const string DEFAULT_ENCRYPTION_KEY = "com.dradanor.utils.FileUtils";

		/// <summary>
		/// JsonUtility writes objects only, so a list is saved inside this holder.
		/// </summary>
		[Serializable]
		private class GenericList<T>
		{
			public List<T> items;
		}

		#region PATHS

		/// <summary>
		/// The absolute path (no file://) of a file in a folder of the data path; with an empty file
		/// name, the folder's own path.
		/// </summary>
		public static string GetFullPathToFile(string folderName, string fileName)
		{
			string path = Application.persistentDataPath;
			string folder = string.IsNullOrEmpty(folderName) ? string.Empty : folderName.Trim('/');
			if (!string.IsNullOrEmpty(folder))
			{
				path += "/" + folder;
			}
			if (!string.IsNullOrEmpty(fileName))
			{
				path += "/" + fileName;
			}
			return path;
		}

		/// <summary>
		/// The last segment of the URL (query left out) as the file name; fileType is what follows
		/// its last ".".
		/// </summary>
		public static string GetFilenameFromURL(string url, out string fileType)
		{
			fileType = string.Empty;
			if (string.IsNullOrEmpty(url))
			{
				return string.Empty;
			}
			string path = url.Split('?')[0];
			string[] segments = path.Split('/');
			string fileName = segments[segments.Length - 1];
			string[] nameParts = fileName.Split('.');
			if (nameParts.Length > 1)
			{
				fileType = nameParts[nameParts.Length - 1];
			}
			return fileName;
		}

		#endregion

		#region FOLDERS

		/// <summary>
		/// Creates the folder (and its parents) when missing: a folder of the data path when
		/// inDataPath is true, otherwise the absolute path given.
		/// </summary>
		public static bool CreateDirectory(string folderName, bool inDataPath = false)
		{
			string path = inDataPath ? GetFullPathToFile(folderName, string.Empty) : folderName;
			try
			{
				Directory.CreateDirectory(path);
				return true;
			}
			catch (Exception e)
			{
				if (Debug.isDebugBuild) Debug.LogWarning("FileUtils: CreateDirectory: " + path + " : " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Deletes every file and folder inside the folder; the folder itself stays.
		/// </summary>
		public static void DirectoryDeleteContents(string fullPath)
		{
			if (!Directory.Exists(fullPath))
			{
				return;
			}
			foreach (string file in Directory.GetFiles(fullPath))
			{
				File.Delete(file);
			}
			foreach (string folder in Directory.GetDirectories(fullPath))
			{
				Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// Copies the files of sourcePath into targetPath (created when missing), replacing files of
		/// the same name, and the subfolders too when recursive. False when the source is missing
		/// or a copy fails.
		/// </summary>
		public static bool DirectoryCopy(string sourcePath, string targetPath, bool recursive)
		{
			if (!Directory.Exists(sourcePath))
			{
				if (Debug.isDebugBuild) Debug.LogWarning("FileUtils: DirectoryCopy: no folder: " + sourcePath);
				return false;
			}
			try
			{
				Directory.CreateDirectory(targetPath);
				foreach (string file in Directory.GetFiles(sourcePath))
				{
					File.Copy(file, Path.Combine(targetPath, Path.GetFileName(file)), true);
				}
				if (recursive)
				{
					foreach (string folder in Directory.GetDirectories(sourcePath))
					{
						if (!DirectoryCopy(folder, Path.Combine(targetPath, Path.GetFileName(folder)), true))
						{
							return false;
						}
					}
				}
				return true;
			}
			catch (Exception e)
			{
				if (Debug.isDebugBuild) Debug.LogWarning("FileUtils: DirectoryCopy: " + sourcePath + " : " + e.Message);
				return false;
			}
		}

		#endregion

		#region FILES

		public static bool CheckFileExists(string fullPathAndFilename)
		{
			return !string.IsNullOrEmpty(fullPathAndFilename) && File.Exists(fullPathAndFilename);
		}

		public static bool CheckFileExists(string folderName, string fileName)
		{
			return !string.IsNullOrEmpty(fileName) && File.Exists(GetFullPathToFile(folderName, fileName));
		}

		/// <summary>
		/// Copies one file to another path, making the target's folder; false when the source is
		/// missing, or the target exists and overwrite is false.
		/// </summary>
		public static bool CopyFile(string sourcePathAndFilename, string targetPathAndFilename, bool overwrite = true)
		{
			if (!File.Exists(sourcePathAndFilename) || (!overwrite && File.Exists(targetPathAndFilename)))
			{
				return false;
			}
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(targetPathAndFilename));
				File.Copy(sourcePathAndFilename, targetPathAndFilename, overwrite);
				return true;
			}
			catch (Exception e)
			{
				if (Debug.isDebugBuild) Debug.LogWarning("FileUtils: CopyFile: " + sourcePathAndFilename + " : " + e.Message);
				return false;
			}
		}

		public static bool CopyFile(string sourceFolder, string sourceFilename, string targetFolder, string targetFilename, bool overwrite)
		{
			return CopyFile(GetFullPathToFile(sourceFolder, sourceFilename), GetFullPathToFile(targetFolder, targetFilename), overwrite);
		}

		/// <summary>
		/// Moves a file, possibly to another folder, replacing a target of the same name.
		/// </summary>
		public static bool RenameFile(string sourceFolder, string sourceFilename, string targetFolder, string targetFilename)
		{
			string sourcePath = GetFullPathToFile(sourceFolder, sourceFilename);
			string targetPath = GetFullPathToFile(targetFolder, targetFilename);
			if (!File.Exists(sourcePath))
			{
				return false;
			}
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
				File.Move(sourcePath, targetPath, true);
				return true;
			}
			catch (Exception e)
			{
				if (Debug.isDebugBuild) Debug.LogWarning("FileUtils: RenameFile: " + sourcePath + " : " + e.Message);
				return false;
			}
		}

		public static bool SaveFile(string folderName, string fileName, byte[] bytes)
		{
			return WriteBytes(GetFullPathToFile(folderName, fileName), bytes);
		}

		public static bool DeleteFile(string fullPathAndFilename)
		{
			if (!CheckFileExists(fullPathAndFilename))
			{
				return false;
			}
			try
			{
				File.Delete(fullPathAndFilename);
				return true;
			}
			catch (Exception e)
			{
				if (Debug.isDebugBuild) Debug.LogWarning("FileUtils: DeleteFile: " + fullPathAndFilename + " : " + e.Message);
				return false;
			}
		}

		public static bool DeleteFile(string folderName, string fileName)
		{
			return DeleteFile(GetFullPathToFile(folderName, fileName));
		}

		#endregion

		#region RECORDS

		/// <summary>
		/// Reads a record saved by SaveEntity with the same key and encrypt flag: an object from its
		/// JSON, or a text as it was saved. False (entity left alone) when there is no file or it
		/// cannot be read.
		/// </summary>
		public static bool LoadEntity<T>(ref T entity, string folderName, string fileName, string encryptionKey = "", bool encrypt = true, bool debugEnable = false)
		{
			string pathAndFilename = GetFullPathToFile(folderName, fileName);
			if (!File.Exists(pathAndFilename))
			{
				if (debugEnable && Debug.isDebugBuild) Debug.Log("FileUtils: LoadEntity: no file: " + pathAndFilename);
				return false;
			}
			try
			{
				byte[] bytes = File.ReadAllBytes(pathAndFilename);
				if (encrypt)
				{
					bytes = Decrypt(bytes, encryptionKey);
				}
				string text = Encoding.UTF8.GetString(bytes);
				if (typeof(T) == typeof(string))
				{
					entity = (T)(object)text;
				}
				else
				{
					T loaded = JsonUtility.FromJson<T>(text);
					if (loaded == null)
					{
						return false;
					}
					entity = loaded;
				}
				if (debugEnable && Debug.isDebugBuild) Debug.Log("FileUtils: LoadEntity: " + pathAndFilename);
				return true;
			}
			catch (Exception e)
			{
				if (Debug.isDebugBuild) Debug.LogWarning("FileUtils: LoadEntity: " + pathAndFilename + " : " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Writes a record: an object as JSON, a text as it is; encrypted with the key (the default
		/// one when empty) unless encrypt is false.
		/// </summary>
		public static bool SaveEntity<T>(T entity, string folderName, string fileName, string encryptionKey = "", bool encrypt = true, bool debugEnable = false)
		{
			if (entity == null)
			{
				return false;
			}
			string pathAndFilename = GetFullPathToFile(folderName, fileName);
			string text = (entity is string) ? entity as string : JsonUtility.ToJson(entity);
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			if (encrypt)
			{
				bytes = Encrypt(bytes, encryptionKey);
			}
			if (debugEnable && Debug.isDebugBuild) Debug.Log("FileUtils: SaveEntity: " + pathAndFilename);
			return WriteBytes(pathAndFilename, bytes);
		}

		/// <summary>
		/// Fills the list from a file written by SaveGenericList; a missing or unreadable file leaves
		/// the list as it is.
		/// </summary>
		public static void LoadGenericList<T>(ref List<T> list, string fullPathAndFilename)
		{
			if (!CheckFileExists(fullPathAndFilename))
			{
				return;
			}
			try
			{
				GenericList<T> saved = JsonUtility.FromJson<GenericList<T>>(File.ReadAllText(fullPathAndFilename));
				if (saved != null && saved.items != null)
				{
					list = saved.items;
				}
			}
			catch (Exception e)
			{
				if (Debug.isDebugBuild) Debug.LogWarning("FileUtils: LoadGenericList: " + fullPathAndFilename + " : " + e.Message);
			}
		}

		public static bool SaveGenericList<T>(List<T> list, string folderName, string fileName)
		{
			GenericList<T> toSave = new GenericList<T>();
			toSave.items = list;
			return WriteBytes(GetFullPathToFile(folderName, fileName), Encoding.UTF8.GetBytes(JsonUtility.ToJson(toSave)));
		}

		#endregion

		private static bool WriteBytes(string pathAndFilename, byte[] bytes)
		{
			if (bytes == null)
			{
				return false;
			}
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(pathAndFilename));
				File.WriteAllBytes(pathAndFilename, bytes);
				return true;
			}
			catch (Exception e)
			{
				if (Debug.isDebugBuild) Debug.LogWarning("FileUtils: could not write " + pathAndFilename + " : " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// AES with a key made from the key text; a fresh IV goes in front of the data.
		/// </summary>
		private static byte[] Encrypt(byte[] data, string encryptionKey)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = KeyFrom(encryptionKey);
				aes.GenerateIV();
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
				{
					byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
					byte[] result = new byte[aes.IV.Length + cipher.Length];
					Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
					Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
					return result;
				}
			}
		}

		private static byte[] Decrypt(byte[] data, string encryptionKey)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = KeyFrom(encryptionKey);
				byte[] iv = new byte[aes.BlockSize / 8];
				Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
				aes.IV = iv;
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				{
					return decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
				}
			}
		}

		private static byte[] KeyFrom(string encryptionKey)
		{
			string key = string.IsNullOrEmpty(encryptionKey) ? DEFAULT_ENCRYPTION_KEY : encryptionKey;
			using (SHA256 sha = SHA256.Create())
			{
				return sha.ComputeHash(Encoding.UTF8.GetBytes(key));
			}
		}
	}
}
