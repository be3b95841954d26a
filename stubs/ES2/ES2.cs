// Stand-in for Easy Save 2 (ES2): ES2, one-call saving and loading of tagged values in files.
using System.Collections.Generic;
using System.IO;
using ES2Types;

public static class ES2
{
	/// <summary>
	/// Saves under the identifier's tag, keeping the file's other tags; without a tag the file
	/// holds only this value.
	/// </summary>
	public static void Save<T>(T value, string identifier)
	{
		var path = new ES2Path(identifier);
		var entry = new ES2Entry(path.tag, typeof(T).FullName, ES2Type.Encode(typeof(T), value));
		var added = new List<ES2Entry> { entry };
		ES2File.Store(path.FullPath, path.HasTag ? ES2File.Merge(ES2File.Load(path.FullPath), added) : added);
	}

	/// <summary>
	/// The value under the identifier's tag, or the file's untagged value; throws when
	/// there is none.
	/// </summary>
	public static T Load<T>(string identifier)
	{
		var path = new ES2Path(identifier);
		var entries = ES2File.Load(path.FullPath);
		var entry = entries.FindLast(e => e.tag == path.tag);
		if (entry == null)
			throw new KeyNotFoundException("Nothing saved at \"" + identifier + "\"");
		return (T)ES2Reader.Value(typeof(T), entry);
	}

	public static List<T> LoadList<T>(string identifier)
	{
		return Load<List<T>>(identifier);
	}

	/// <summary>
	/// With a tag: whether the file holds that tag; without: whether the file or folder exists.
	/// </summary>
	public static bool Exists(string identifier)
	{
		var path = new ES2Path(identifier);
		var full = path.FullPath;
		if (!path.HasTag)
			return File.Exists(full) || Directory.Exists(full);
		return File.Exists(full) && ES2File.Load(full).Exists(e => e.tag == path.tag);
	}

	/// <summary>
	/// With a tag, removes that tag from the file; otherwise deletes the file, or the folder with
	/// everything in it.
	/// </summary>
	public static void Delete(string identifier)
	{
		var path = new ES2Path(identifier);
		var full = path.FullPath;
		if (path.HasTag)
		{
			if (File.Exists(full))
				ES2File.Store(full, ES2File.Load(full).FindAll(e => e.tag != path.tag));
		}
		else if (Directory.Exists(full))
			Directory.Delete(full, true);
		else if (File.Exists(full))
			File.Delete(full);
	}

	/// <summary>
	/// The names of the files in the folder (relative folders are under persistentDataPath).
	/// </summary>
	public static string[] GetFiles(string folder)
	{
		var full = new ES2Path(folder).FullPath;
		if (!Directory.Exists(full))
			return new string[0];
		var files = Directory.GetFiles(full);
		for (int i = 0; i < files.Length; i++)
			files[i] = Path.GetFileName(files[i]);
		return files;
	}
}
