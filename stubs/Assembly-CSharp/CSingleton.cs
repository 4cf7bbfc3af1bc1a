// Stand-in for the game's Assembly-CSharp (the game can't be had here): CSingleton<T>, the base of the game's managers.
// Instance is set in Awake; a subclass whose own Awake hides this one is still found on first use.
using UnityEngine;

public class CSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T s_Instance;

    public static T Instance
    {
        get
        {
            if (s_Instance == null)
                s_Instance = FindObjectOfType<T>();
            return s_Instance;
        }
        set => s_Instance = value;
    }

    public virtual void Awake()
    {
        s_Instance = this as T;
    }
}
