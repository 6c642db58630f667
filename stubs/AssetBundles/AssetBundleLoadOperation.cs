// Stand-in for Unity's AssetBundleManager sample (namespace AssetBundles): the load operations, usable as coroutines.
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    /// <summary>A coroutine-able operation: yields until IsDone().</summary>
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current { get { return null; } }
        public bool MoveNext() { return !IsDone(); }
        public void Reset() { }
        public abstract bool IsDone();
    }

    /// <summary>Done at once: the asset was found (or stood in for) when the operation was made.</summary>
    public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        readonly UnityEngine.Object asset;

        public AssetBundleLoadAssetOperation(UnityEngine.Object asset)
        {
            this.asset = asset;
        }

        public T GetAsset<T>() where T : UnityEngine.Object { return asset as T; }
        public override bool IsDone() { return true; }
    }

    /// <summary>Hands on to SceneManager.LoadSceneAsync and is done when that is.</summary>
    public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
    {
        readonly AsyncOperation request;

        public AssetBundleLoadLevelOperation(string levelName, bool isAdditive)
        {
            request = SceneManager.LoadSceneAsync(levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
        }

        public override bool IsDone() { return request == null || request.isDone; }
    }
}
