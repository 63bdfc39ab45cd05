/*
 * Keeps the first instance of each subclass across scene loads and destroys later duplicates in
 * their Awake.
 */
using UnityEngine;

/// <summary>
/// 跨场景常驻单例：第一个实例保留并 DontDestroyOnLoad，之后出现的副本自毁。
/// </summary>
public abstract class PersistentSingleton<T> : MonoBehaviour where T : PersistentSingleton<T>
{
    public static T Instance;

    protected virtual void Awake()
    {
        if (Instance == null)
        {
            // Instance is set only in Awake, so it is null until the first instance wakes.
            Instance = (T)this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // Destroys the whole duplicate GameObject, including any other components on it.
            Destroy(gameObject);
        }
    }
}
