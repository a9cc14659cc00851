/*
 * A singleton that exposes the game's manager components as public fields. RegisterComponent<T>
 * returns GetOrAddComponent<T> called on the single Toolbox instance.
 */
using UnityEngine;

public class Toolbox : Singleton<Toolbox>
{
    public StatePersister statePersister;
    public SoundManager soundManager;
    public ParseManager parseManager;
    public GameCenterManager gameCenterManager;

    public InAppManager inAppManager;

    protected Toolbox() { }

    void Awake()
    {
    }

    public static T RegisterComponent<T>() where T : Component
    {
        return Singleton<Toolbox>.Instance.GetOrAddComponent<T>();
    }
}
