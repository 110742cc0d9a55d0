/*
 * Base of the managers: the one instance of T in the scene, set when the component wakes.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance { get; private set; }

    protected void Awake()
    {
        Instance = this as T;
    }
}
