// Stand-in for the Prime31 iCloud plug-in: a key-value store kept in memory.
using System.Collections.Generic;

public static class iCloudBinding
{
	static readonly Dictionary<string, object> values = new Dictionary<string, object>();

	public static bool isiCloudAvailable() { return true; }
	public static void setInt(int value, string key) { values[key] = value; }
	public static void setString(string value, string key) { values[key] = value; }
	public static bool synchronize() { return true; }
}
