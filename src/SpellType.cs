/*
 * Spell kinds; no members are declared, so none has a name.
 */
using UnityEngine;

public enum SpellType
{
}
