using UnityEngine;

/// <summary>The game's sound manager, held by Toolbox; nothing in these scripts calls it.</summary>
public class SoundManager : MonoBehaviour
{
}
