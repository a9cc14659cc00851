using UnityEngine;

/// <summary>The game's Game Center manager, held by Toolbox; nothing in these scripts calls it.</summary>
public class GameCenterManager : MonoBehaviour
{
}
