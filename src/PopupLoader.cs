using System;
using Action = System.Action;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Fabric.Crashlytics;
using AssetBundles;
using UnityHelpers;

/// <summary>
/// Class that responsible to instantiate and destroy prefabs kept in AssetBundles.
/// </summary>
public class PopupLoader : MonoBehaviour {
	public static PopupLoader Instance;

	public Camera Camera3D;
	public Camera Camera2D;

	private const string bundleName = "popup-bundle";
	private const string bundleSufix = "-Prefab";
	//Map containing currently instantiated prefabs of almost kind
	private Dictionary<string, AbstractPopup> currentPopups;
	/// <summary>
	/// Keyed like currentPopups; an entry exists only while a load coroutine for that type is
	/// pending and holds its kind and failure callback.
	/// </summary>
	private Dictionary<string, LoadingData> _prefabsLoadingData;

	public Dictionary<string, AbstractPopup> CurrentPopups {
		get { return currentPopups; }
	}

	private float defaultCamera2DDepth;
	private float defaultCamera3DDepth;

	private void Awake() {
		PopupLoader.Instance = this;

		currentPopups = new Dictionary<string, AbstractPopup>();
		_prefabsLoadingData = new Dictionary<string, LoadingData>();

		DontDestroyOnLoad(gameObject);
		SceneManager.sceneLoaded += LevelLoadedCallback;

		// Captured once so the 3D camera depth can be restored after a popup that raised it is
		// hidden or unloaded.
		defaultCamera2DDepth = Camera2D.depth;
		defaultCamera3DDepth = Camera3D.depth;
	}

	/// <summary>
	/// Hide instance of prefab from AssetBundles which name is the same class with T
	/// </summary>
	/// <typeparam name="T">Has to be abstractPopup</typeparam>
	public delegate void PopupDelegate<T>(T popupInstance);

	public void HidePopup<T>(PopupDelegate<T> customHide = null) where T : AbstractPopup {
		string typeName = typeof(T).ToString();
		//If instance of that popup exists 
		AbstractPopup popupFromDictionary;
		// A popup with CameraDepth below zero never changed the 3D camera depth, so there is
		// nothing to restore.
		if (currentPopups.TryGetValue(typeName, out popupFromDictionary) &&
			popupFromDictionary.Require3DCamera &&
			popupFromDictionary.CameraDepth >= 0f) {
			Camera3D.depth = defaultCamera3DDepth;
		}

		if (_prefabsLoadingData.ContainsKey(typeName)) {
			// A pending hide load is left running and the hide request is dropped entirely.
			if (_prefabsLoadingData[typeName].Type == LoadingData.LoadingType.forHiding) {
				return;
			}

			if (_prefabsLoadingData[typeName].Type == LoadingData.LoadingType.externalRequest) {
				// A pending external request is cancelled before hiding so it cannot show the
				// popup after the hide.
				KillLoading<T>();
			} else {
				DDebug.LogError("Not handled case", LogTags.defaultTag);
			}
		}

		//Invoke standard hiding delegate
		if (customHide == null) {
			// Hiding still goes through the loader, so a popup that is not instantiated is loaded
			// from the bundle only to be hidden.
			StartPopupLoadingCoroutine<T>(LoadingData.LoadingType.forHiding, (instance) => instance.Hide());
		} else { //Invoke custom hiding delegate
			StartPopupLoadingCoroutine(LoadingData.LoadingType.forHiding, customHide);
		}
	}

	/// <summary>
	/// Returns true when a pending load existed; its coroutine is stopped and its entry removed
	/// without calling its OnFailed.
	/// </summary>
	public bool KillLoading<T>() where T : AbstractPopup {
		string typeName = typeof(T).ToString();

		if (_prefabsLoadingData.ContainsKey(typeName)) {
			if (_prefabsLoadingData[typeName].LoadingCoroutine != null) {
				StopCoroutine(_prefabsLoadingData[typeName].LoadingCoroutine);
			}

			_prefabsLoadingData.Remove(typeName);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Checks to see if an instance of prefab is already instantiated
	/// If it is it passes that instance, if not it instantiates the prefab
	/// and passes that instance throughout the provided delegate method
	/// </summary>
	/// <typeparam name="T">Has to be abstractPopup</typeparam>
	public void GetPopup<T>(PopupDelegate<T> onFound, Action onFailed = null) where T : AbstractPopup {
		string popupName = typeof(T).ToString();

		// Only one load per type may be pending; a newer external request supersedes the older
		// one.
		if (_prefabsLoadingData.ContainsKey(popupName)) {
			var currentPopupData = _prefabsLoadingData[popupName];
			if (currentPopupData.Type == LoadingData.LoadingType.externalRequest) {
				DDebug.LogWarning("Trying to load popup " + popupName + " that is currently loaded from bundles. Previous request is going to fail",
					LogTags.defaultTag);

				//If previous request failed then invoke relevant Action
				if (currentPopupData.OnFailed != null) {
					// The superseded caller is told its request failed before its coroutine is
					// stopped.
					currentPopupData.OnFailed();
				}

				KillLoading<T>();
			} else if (currentPopupData.Type == LoadingData.LoadingType.forHiding) {
				KillLoading<T>();
			} else {
				DDebug.LogError("Not handled case", LogTags.defaultTag);
			}
		}

		// An instance already attached to Camera3D raises its depth again, as HidePopup restored it.
		AbstractPopup existing;
		if (currentPopups.TryGetValue(popupName, out existing) && existing != null &&
			existing.Require3DCamera && existing.CameraDepth >= 0f) {
			Camera3D.depth = existing.CameraDepth;
		}

		StartPopupLoadingCoroutine(LoadingData.LoadingType.externalRequest, onFound, onFailed);
	}

	private void StartPopupLoadingCoroutine<T>(LoadingData.LoadingType type,
		                                       PopupDelegate<T> onFound,
		                                       Action onFailed = null
	) {
		string preferenceName = typeof(T).ToString();

		// An entry is added only for types with no live instance yet (the coroutine removes it once
		// the load is done; for a live instance it never would). It is added before the coroutine
		// starts, so a load that finishes at once removes it too.
		AbstractPopup existing;
		bool loading = !(currentPopups.TryGetValue(preferenceName, out existing) && existing != null);
		if (loading) {
			_prefabsLoadingData.Add(preferenceName, new LoadingData(null, type, onFailed));
		}
		Coroutine coroutine = StartCoroutine(GetPopupCoroutine(onFound, onFailed));
		LoadingData pending;
		if (loading && _prefabsLoadingData.TryGetValue(preferenceName, out pending)) {
			pending.LoadingCoroutine = coroutine;
		}
	}

	private void OnDestroy() {
		StopAllCoroutines();
		SceneManager.sceneLoaded -= LevelLoadedCallback;
	}

	private void LevelLoadedCallback(Scene scene, LoadSceneMode mode) {
		// RewardsController is the one popup discarded on every scene load; other popups persist
		// with the loader.
		UnloadPopup<RewardsController>();
	}

	private IEnumerator GetPopupCoroutine<T>(PopupDelegate<T> onFound, Action onFailed = null) {
		string typeName = typeof(T).ToString();
		T popupInstance = default(T);

		//We look for the popupType inside the currentInstantiatedPrefab dictionary
		//If we cant find it it means that it wasn't instantiated before
		//So we instantiate it and add it to the currentInstantiatedPrefab dictionary
		AbstractPopup popupFromDictionary;
		// A destroyed Unity object compares equal to null, so a stale dictionary entry falls
		// through to reloading.
		if (currentPopups.TryGetValue(typeName, out popupFromDictionary) &&
			popupFromDictionary != null) {
			popupInstance = popupFromDictionary.GetComponent<T>();
		} else {
			// remove destroyed gameObject from dictionary
			currentPopups.Remove(typeName);

			AssetBundleLoadAssetOperation loadAssetOp = AssetBundleManager.LoadAssetAsync(bundleName,
				typeName + bundleSufix,
				typeof(GameObject));

			// Polled once per frame until the asset bundle operation completes.
			yield return new WaitUntil(() => loadAssetOp.IsDone());

			//Remove queue intro for popup, same keys means same popups
			if (_prefabsLoadingData.ContainsKey(typeName)) {
				_prefabsLoadingData.Remove(typeName);
			}

			// The prefab is named after the type plus "-Prefab", e.g. type ConfirmMonit loads
			// "ConfirmMonit-Prefab".
			GameObject popupPrefab = loadAssetOp.GetAsset<GameObject>();
			if (popupPrefab != null) {
				//We instantiate the prefab and save its reference
				//so we can then return a reference to it in the OnGetHandler delegate
				GameObject instance = GameObject.Instantiate(popupPrefab,
					Vector3.zero,
					Quaternion.identity);

				if (instance != null) {
					popupInstance = instance.GetComponent<T>();
				}
			} else {
				// A missing prefab is treated as fatal: the exception is recorded, the app is
				// crashed and then quit.
				DDebug.LogError("Asset bundle manager has failed loding popup loaded asset bundle, forcing a crash", LogTags.defaultTag);
				Crashlytics.RecordCustomException("Asset bundles not loaded", "Asset bundle manager has failed loding popup loaded asset bundle, forcing a crash", System.Environment.StackTrace);
				Crashlytics.Crash();
				Application.Quit();
			}
		}

		//We check if the instantiation of the prefab has failed
		if (popupInstance != null) {
			// The Unity bool conversion filters out a T that is not an AbstractPopup or is a
			// destroyed object.
			if (popupInstance as AbstractPopup) {
				//We store our instantiated prefab to the currentInstantiatedPrefab dictionary
				if (!currentPopups.ContainsKey(typeName)) {
					AbstractPopup popup = popupInstance as AbstractPopup;

					currentPopups.Add(typeName, popupInstance as AbstractPopup);
					if (popup.Require3DCamera == true) {
						// 3D popups sit at a fixed local offset in front of Camera3D; 2D popups
						// sit at the Camera2D origin.
						popup.transform.parent = Camera3D.transform;
						popup.transform.localPosition = new Vector3(-68.5f, 0, 665.1f);

						// A negative CameraDepth means the popup leaves the 3D camera depth
						// unchanged.
						if (popup.CameraDepth >= 0) {
							Camera3D.depth = popup.CameraDepth;
						}
					} else {
						//We set it as its prefab's parent
						popup.transform.parent = Camera2D.transform;
						popup.transform.localPosition = Vector3.zero;
					}

					// Reset after reparenting, because assigning transform.parent keeps world
					// scale and would otherwise skew local scale.
					popup.transform.localScale = Vector3.one;
				}

				//And finally we return our instance object
				onFound(popupInstance);
			} else {
				DDebug.Log("Popup type of: '" + typeName + "' is not an abstract popup", LogTags.defaultTag);
				if (onFailed != null) {
					onFailed();
				}
			}
		} else {
			DDebug.Log("Popup type of: '" + typeName + "' was not found", LogTags.defaultTag);
			if (onFailed != null) {
				onFailed();
			}
		}
	}

	/// <summary>
	/// Unload a prefab that was instantiated when Get method was called
	/// Will get its name from the provided type and remove it from the currentInstantiatedPrefab dictionary
	/// </summary>
	/// <typeparam name="T">Has to be abstractPopup</typeparam>
	public bool UnloadPopup<T>() {
		AbstractPopup popupInstance;
		string typeName = typeof(T).ToString();

		//We search the prefab in our currentInstantiatedPrefab dictionary
		currentPopups.TryGetValue(typeName, out popupInstance);

		// Depth is restored before destroying, mirroring what GetPopupCoroutine set when it
		// attached the popup.
		if (popupInstance &&
			popupInstance.Require3DCamera &&
			popupInstance.CameraDepth >= 0) {
			Camera3D.depth = defaultCamera3DDepth;
		}

		if (popupInstance != null) {
			//We remove it from the dictionary and destroy it
			currentPopups.Remove(typeName);
			GameObject.Destroy(popupInstance.gameObject);
			return true;
		}

		return false;
	}
}
