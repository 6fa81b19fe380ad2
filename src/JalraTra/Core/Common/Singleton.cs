/*
 * Gives each T one MonoBehaviour instance. Instance adopts an active object of T or, unless the
 * game is quitting, creates a GameObject for it, and Awake claims the slot when it is empty. Init
 * runs once per component, only through the instance's paths, and Initialized turns true after it.
 * OnDestroy of the instance frees the slot. A duplicate only logs a warning and stays alive.
 */
using UnityEngine;

namespace JalraTra.Core.Common
{
	public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
	{
		private static T _Instance;

		/// <summary>
		/// Static in a generic class, so each T has its own flag.
		/// </summary>
		protected static bool _Quitting;

		private bool _InitCalled;

		public static bool Initialized { get; private set; }

		public static T Instance
		{
			get
			{
				if (_Instance == null)
				{
					_Instance = FindObjectOfType<T>();
					if (_Instance == null && !_Quitting)
					{
						_Instance = new GameObject(typeof(T).Name).AddComponent<T>();
					}

					if (_Instance != null)
					{
						_Instance.InitOnce();
					}
				}

				return _Instance;
			}
		}

		#region Unity Overrides

		protected virtual void Awake()
		{
			if (_Instance == null)
			{
				_Quitting = false;
				_Instance = (T)this;
			}

			if (_Instance == this)
			{
				InitOnce();
			}
			else
			{
				Logging.Log(Logging.Level.Warning, this, "Another " + typeof(T).Name + " is already the instance.");
			}
		}

		protected virtual void OnDestroy()
		{
			if (_Instance == this)
			{
				_Instance = null;
				Initialized = false;
			}
		}

		protected virtual void OnApplicationQuit()
		{
			_Quitting = true;
		}

		#endregion

		#region Protected Methods

		protected virtual void Init()
		{
		}

		#endregion

		#region Private Methods

		private void InitOnce()
		{
			if (!_InitCalled)
			{
				_InitCalled = true;
				Init();
				if (_Instance == this)
				{
					Initialized = true;
				}
			}
		}

		#endregion
	}
}
