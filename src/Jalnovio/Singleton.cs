using UnityEngine;

namespace Jalnovio
{
    /// <summary>
    /// Base of the scene-wide components: Instance is the one component of type T in the scene,
    /// found on first use and held until it is destroyed.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                }
                return instance;
            }
        }
    }
}
