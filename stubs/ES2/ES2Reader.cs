// Stand-in for Easy Save 2 (ES2): ES2Reader, which reads tagged values back from a file or bytes.
using System;
using System.Collections.Generic;
using System.IO;
using ES2Types;
using UnityEngine;

public class ES2Reader : IDisposable
{
	readonly List<ES2Entry> entries;
	readonly Dictionary<string, ES2Entry> byTag = new Dictionary<string, ES2Entry>();
	readonly List<ES2Entry> untagged = new List<ES2Entry>();
	int nextUntagged;

	ES2Reader(List<ES2Entry> entries)
	{
		this.entries = entries;
		foreach (var e in entries)
		{
			if (e.tag.Length == 0)
				untagged.Add(e);
			else
				byTag[e.tag] = e; // the last value written under a tag wins
		}
	}

	/// <summary>
	/// Reads the whole file the identifier names; a missing file throws.
	/// </summary>
	public static ES2Reader Create(string identifier)
	{
		var path = new ES2Path(identifier).FullPath;
		if (!File.Exists(path))
			throw new FileNotFoundException("No ES2 save at " + path, path);
		return new ES2Reader(ES2File.Parse(File.ReadAllBytes(path)));
	}

	public static ES2Reader Create(byte[] bytes, ES2Settings settings)
	{
		return new ES2Reader(ES2File.Parse(bytes));
	}

	public bool TagExists(string tag)
	{
		return byTag.ContainsKey(tag);
	}

	public T Read<T>(string tag)
	{
		return (T)Value(typeof(T), Entry(tag));
	}

	/// <summary>
	/// The next untagged value.
	/// </summary>
	public T Read<T>()
	{
		if (nextUntagged >= untagged.Count)
			throw new EndOfStreamException("No more untagged values in the ES2 data");
		return (T)Value(typeof(T), untagged[nextUntagged++]);
	}

	public T[] ReadArray<T>(string tag)
	{
		return Read<T[]>(tag);
	}

	public T[] ReadArray<T>()
	{
		return Read<T[]>();
	}

	public List<T> ReadList<T>(string tag)
	{
		return Read<List<T>>(tag);
	}

	public Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>(string tag)
	{
		return Read<Dictionary<TKey, TValue>>(tag);
	}

	/// <summary>
	/// Reads a saved component (Transform, Rigidbody2D) into the one on the GameObject, adding
	/// it when missing.
	/// </summary>
	public void ReadComponent(string tag, GameObject gameObject)
	{
		var e = Entry(tag);
		var type = typeof(Component).Assembly.GetType(e.typeName);
		if (type == null || !typeof(Component).IsAssignableFrom(type))
			throw new InvalidDataException("Tag \"" + tag + "\" holds no component but " + e.typeName);
		var component = gameObject.GetComponent(type);
		if (component == null)
			component = gameObject.AddComponent(type);
		ES2Type.DecodeInto(e.data, component);
	}

	ES2Entry Entry(string tag)
	{
		ES2Entry e;
		if (!byTag.TryGetValue(tag, out e))
			throw new KeyNotFoundException("Tag \"" + tag + "\" was not found in the ES2 data");
		return e;
	}

	/// <summary>
	/// Decodes the entry as T; a number saved as another number type (or an enum) is converted.
	/// </summary>
	internal static object Value(Type t, ES2Entry e)
	{
		var saved = ES2Type.Primitive(e.typeName);
		var target = t.IsEnum ? typeof(int) : t;
		if (saved != null && saved != target && ES2Type.Primitive(target.FullName) != null)
		{
			var converted = Convert.ChangeType(ES2Type.Decode(saved, e.data), target);
			return t.IsEnum ? Enum.ToObject(t, converted) : converted;
		}
		return ES2Type.Decode(t, e.data);
	}

	public void Dispose()
	{
	}
}
