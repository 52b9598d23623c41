using UnityEngine;

/// <summary>
/// Marks the scarab boss of the scarab boss level; the level finds it under its boss object and keeps it.
/// </summary>
public class ScarabBossManager : MonoBehaviour
{
}
