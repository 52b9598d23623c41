// Stand-in for the NVIDIA 3D Vision checker plug-in: stereo 3D is never on here (not a Tegra device).
public static class Nv3DVChecker
{
	public static bool isEnabled() { return false; }
}
