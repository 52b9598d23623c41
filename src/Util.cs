using UnityEngine;

// the edition is fixed when the game is built: Standard Full unless THD and/or LITE is defined
public class Util
{
#if THD
	private const bool thd = true;
#else
	private const bool thd = false;
#endif
#if LITE
	private const bool lite = true;
#else
	private const bool lite = false;
#endif
	
	public static bool IsTHDFull { get { return thd && !lite; } }
	public static bool IsTHDLite { get { return thd && lite; } }
	public static bool IsStandardFull { get { return !thd && !lite; } }
	public static bool IsStandardLite { get { return !thd && lite; } }
}
