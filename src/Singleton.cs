/*
 * Keeps one live instance per component type: the first to Awake becomes Shared, and each later
 * one destroys its own GameObject.
 */
using UnityEngine;

namespace CalleRio
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static readonly object lockObject = new object();
        private static T                instance;
        
        public static T Shared => instance;
        
        protected virtual void Awake()
        {
            lock (lockObject)
            {
                if (null == instance)
                {
                    // The first instance to wake is the one that stays.
                    instance = this as T;
                    // DontDestroyOnLoad works only on root objects, so nested singletons stay tied
                    // to their scene.
                    if (gameObject.transform.parent == null)
                        DontDestroyOnLoad(gameObject);
                    Shared.name = "(singleton) " + typeof(T);
                }
                else
                {
                    Destroy(gameObject);
                    // Destroy takes effect at frame end, so this rename is still visible to
                    // subclass Awake code, which checks for it and returns early.
                    gameObject.name = "Destroyed";
                }
            }
        }
    }
}
