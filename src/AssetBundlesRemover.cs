/*
 * Deletes asset bundle folders under the persistent data path's UnityCache/Shared folder. It can
 * remove one bundle by name and hash, every bundle listed in a manifest, every subfolder, or the
 * folder holding a file whose name contains a given string. Here a bundle's folder name is the
 * lowercase hex SHA-1 of the bundle name followed by the hash text.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System.IO;

public static class AssetBundlesRemover 
{
	public static bool RemoveAssetBundleFromCache(string bundleName, Hash128 hash)
	{
		// Example: bundle "ui" hashes the string "ui" plus the Hash128 text, giving a 40-character
		// hex folder name.
		string path = Application.persistentDataPath + "//UnityCache//Shared//" + GetHashString(bundleName + hash.ToString());
		
		if(Directory.Exists(path))
		{
			Directory.Delete(path, true);
            DDebug.Log("Deleting path " + path, LogTags.defaultTag);
			return true;
		}
		else
		{
            DDebug.Log("Path does not exist " + path, LogTags.defaultTag);
			return false;
		}
	}


	/// <summary>
	/// Each removal's result is ignored, so a bundle with no cached folder is only logged.
	/// </summary>
	public static void NukeCacheCarefully(AssetBundleManifest manifest)
	{
		foreach(string bundle in manifest.GetAllAssetBundles())
		{
			Hash128 hash = manifest.GetAssetBundleHash(bundle);
			RemoveAssetBundleFromCache(bundle, hash);
		}
	}
	
	/// <summary>
	/// Removes every subfolder, including ones for bundles no manifest lists. Files lying directly
	/// in the Shared folder stay.
	/// </summary>
	public static void NukeCache()
	{
		if(Directory.Exists(Application.persistentDataPath + "//UnityCache//Shared//"))
		{
			foreach(string dir in Directory.GetDirectories(Application.persistentDataPath + "//UnityCache//Shared//"))
			{
				if(Directory.Exists(dir))
             		Directory.Delete(dir, true);
			}
		}
		else
			DDebug.Log("Nothing to nuke", LogTags.defaultTag);
	}
	
	public static byte[] GetHash(string inputString)
	{
		HashAlgorithm algorithm = SHA1.Create();  
		return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString)); 
	}
	
	public static string GetHashString(string inputString)
	{
		StringBuilder sb = new StringBuilder();
		foreach (byte b in GetHash(inputString))
		{
			// "x2" writes each byte as two lowercase hex digits, so the 20 SHA-1 bytes become 40
			// characters.
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}

	public static bool RemoveAssetBundleFromCache(string uniqueSceneNameFromBundle)
	{
		
		// Searches the whole persistent data path, not only the cache folder, and deletes the
		// first directory found that holds a matching file.
		string path = FindDirectory(Application.persistentDataPath, uniqueSceneNameFromBundle);
		
		if(path != null)
		{
			Directory.Delete(path, true);
            DDebug.Log("Deleting path " + path, LogTags.defaultTag);
			return true;
		}
		else
		{
            DDebug.Log("Unable to find bundle with '" + uniqueSceneNameFromBundle + "' name", LogTags.defaultTag);
			return false;
		}
	}
	
	//Utility methods

	public static void PrintDirectory(string path)
	{
		// Logs the file names, then recurses into each subfolder, giving a depth-first listing
		// under the assetBundles tag.
		DirectoryInfo directory = new DirectoryInfo(path);
		
		
		DirectoryInfo[] dirs = directory.GetDirectories();
		FileInfo[] files = directory.GetFiles();

        foreach (var file in files)
        {
            DDebug.Log("FILE: " + file.Name, LogTags.assetBundles);
        }

        foreach (var newDir in dirs)
        {
            string newPath = path + "/" + newDir.Name;
            DDebug.Log("DIRECTORY: " + newPath, LogTags.assetBundles);
            PrintDirectory(newPath);
        }

	}
	
	private static string FindDirectory(string path, string fileName)
	{
		DirectoryInfo directory = new DirectoryInfo(path);
		
		
		DirectoryInfo[] dirs = directory.GetDirectories();
		FileInfo[] files = directory.GetFiles();

        foreach (var file in files)
        {
            // Contains matches any case-sensitive substring of the file name. Files in the current
            // folder are checked before descending into subfolders.
            if (file.Name.Contains(fileName))
            {
                return path;
            }
        }

        foreach (var newDir in dirs)
        {
            string newPath = path + "/" + newDir.Name;
            string result = FindDirectory(newPath, fileName);
            if (result != null)
            {
                return result;
            }
        }

		return null;
		
	}
}
