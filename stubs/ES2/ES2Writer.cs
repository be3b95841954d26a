// Stand-in for Easy Save 2 (ES2): ES2Writer, which writes tagged values to a file or to memory.
using System;
using System.Collections.Generic;
using ES2Types;

public class ES2Writer : IDisposable
{
	readonly ES2Settings settings;
	internal readonly List<ES2Entry> entries = new List<ES2Entry>();

	/// <summary>
	/// What was written so far, in the save file format.
	/// </summary>
	public readonly ES2Stream stream;

	ES2Writer(ES2Settings settings)
	{
		this.settings = settings;
		stream = new ES2Stream(this);
	}

	/// <summary>
	/// A writer to the file the identifier names (its tag, if any, is not used); nothing
	/// reaches the file before Save.
	/// </summary>
	public static ES2Writer Create(string identifier)
	{
		return new ES2Writer(new ES2Settings(identifier));
	}

	public static ES2Writer Create(ES2Settings settings)
	{
		return new ES2Writer(settings);
	}

	public void Write<T>(T value, string tag)
	{
		entries.Add(new ES2Entry(tag, typeof(T).FullName, ES2Type.Encode(typeof(T), value)));
	}

	/// <summary>
	/// An untagged value; a reader gets untagged values back in the order they were written.
	/// </summary>
	public void Write<T>(T value)
	{
		Write(value, string.Empty);
	}

	/// <summary>
	/// Writes the values to the file. With keepOtherTags the file's other tagged values stay,
	/// otherwise the file holds only what this writer wrote. A memory writer has no file.
	/// </summary>
	public void Save(bool keepOtherTags)
	{
		if (settings.saveLocation == ES2Settings.SaveLocation.Memory)
			return;
		var path = settings.filenameData.FullPath;
		ES2File.Store(path, keepOtherTags ? ES2File.Merge(ES2File.Load(path), entries) : entries);
	}

	public void Dispose()
	{
	}
}

public class ES2Stream
{
	readonly ES2Writer writer;

	internal ES2Stream(ES2Writer writer)
	{
		this.writer = writer;
	}

	public byte[] ReadAllBytes()
	{
		return ES2File.Build(writer.entries);
	}
}
