// Stand-in for Easy Save 2 (ES2): ES2Settings, where a writer or reader keeps its data.
public class ES2Settings
{
	public enum SaveLocation
	{
		File,
		Memory
	}

	public SaveLocation saveLocation;
	public ES2Path filenameData;

	public ES2Settings() : this(SaveLocation.File)
	{
	}

	public ES2Settings(SaveLocation saveLocation)
	{
		this.saveLocation = saveLocation;
		filenameData = new ES2Path(string.Empty);
	}

	public ES2Settings(string identifier)
	{
		saveLocation = SaveLocation.File;
		filenameData = new ES2Path(identifier);
	}
}
