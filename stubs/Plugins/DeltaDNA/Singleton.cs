// Stand-in for the DeltaDNA SDK's Singleton<T>: the one component of type T, found in the scene or
// created on a kept-alive GameObject at first use (again after it was destroyed).
using UnityEngine;

namespace DeltaDNA
{
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T _instance;
		private static readonly object _lock = new object();

		public static T Instance
		{
			get
			{
				lock (_lock)
				{
					if (_instance == null)
					{
						_instance = FindObjectOfType<T>();
						if (_instance == null)
						{
							GameObject singleton = new GameObject("(singleton) " + typeof(T).ToString());
							_instance = singleton.AddComponent<T>();
							DontDestroyOnLoad(singleton);
						}
					}
					return _instance;
				}
			}
		}
	}
}
