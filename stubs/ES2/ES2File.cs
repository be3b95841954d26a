// Stand-in for Easy Save 2 (ES2): the file format of the replacement, a list of tagged entries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// One saved value: its tag (empty when written without one), the name of the type it was
/// written as, and its encoded bytes.
/// </summary>
internal class ES2Entry
{
	public string tag;
	public string typeName;
	public byte[] data;

	public ES2Entry(string tag, string typeName, byte[] data)
	{
		this.tag = tag ?? string.Empty;
		this.typeName = typeName;
		this.data = data;
	}
}

/// <summary>
/// A file is the four bytes "ES2r", an entry count, then per entry the tag, the type name and
/// the length-prefixed data.
/// </summary>
internal static class ES2File
{
	static readonly byte[] magic = Encoding.ASCII.GetBytes("ES2r");

	public static byte[] Build(List<ES2Entry> entries)
	{
		using (var ms = new MemoryStream())
		using (var w = new BinaryWriter(ms, Encoding.UTF8))
		{
			w.Write(magic);
			w.Write(entries.Count);
			foreach (var e in entries)
			{
				w.Write(e.tag);
				w.Write(e.typeName);
				w.Write(e.data.Length);
				w.Write(e.data);
			}
			w.Flush();
			return ms.ToArray();
		}
	}

	public static List<ES2Entry> Parse(byte[] bytes)
	{
		using (var r = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8))
		{
			var head = r.ReadBytes(magic.Length);
			if (head.Length != magic.Length || Encoding.ASCII.GetString(head) != "ES2r")
				throw new InvalidDataException("Not an ES2 save");
			int count = r.ReadInt32();
			var entries = new List<ES2Entry>(count);
			for (int i = 0; i < count; i++)
			{
				string tag = r.ReadString();
				string typeName = r.ReadString();
				int len = r.ReadInt32();
				var data = r.ReadBytes(len);
				if (data.Length != len)
					throw new EndOfStreamException("ES2 save is cut short");
				entries.Add(new ES2Entry(tag, typeName, data));
			}
			return entries;
		}
	}

	/// <summary>
	/// The entries in the file, or an empty list when there is no file.
	/// </summary>
	public static List<ES2Entry> Load(string fullPath)
	{
		return File.Exists(fullPath) ? Parse(File.ReadAllBytes(fullPath)) : new List<ES2Entry>();
	}

	public static void Store(string fullPath, List<ES2Entry> entries)
	{
		var dir = Path.GetDirectoryName(fullPath);
		if (!string.IsNullOrEmpty(dir))
			Directory.CreateDirectory(dir);
		File.WriteAllBytes(fullPath, Build(entries));
	}

	/// <summary>
	/// Puts the new entries in place of the old ones with the same tags; an untagged new entry
	/// replaces all untagged old ones.
	/// </summary>
	public static List<ES2Entry> Merge(List<ES2Entry> old, List<ES2Entry> added)
	{
		var tags = new HashSet<string>();
		foreach (var e in added)
			tags.Add(e.tag);
		var result = old.FindAll(e => !tags.Contains(e.tag));
		result.AddRange(added);
		return result;
	}
}

/// <summary>
/// An ES2 identifier split into its file path and its tag, e.g. "game.es2?tag=version".
/// </summary>
public class ES2Path
{
	public string filePath;
	public string tag;

	public ES2Path(string identifier)
	{
		identifier = identifier ?? string.Empty;
		int q = identifier.IndexOf('?');
		filePath = q < 0 ? identifier : identifier.Substring(0, q);
		tag = string.Empty;
		if (q < 0)
			return;
		foreach (var part in identifier.Substring(q + 1).Split('&'))
		{
			if (part.StartsWith("tag=", StringComparison.Ordinal))
				tag = Uri.UnescapeDataString(part.Substring(4));
		}
	}

	public bool HasTag { get { return !string.IsNullOrEmpty(tag); } }

	/// <summary>
	/// Relative paths are under Application.persistentDataPath.
	/// </summary>
	public string FullPath
	{
		get
		{
			return Path.IsPathRooted(filePath) ? filePath : Path.Combine(Application.persistentDataPath, filePath);
		}
	}
}
