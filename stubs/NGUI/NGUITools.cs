// Stand-in for NGUI (NGUITools): activation, child creation, destruction, parent lookup and UI sounds.
using UnityEngine;

public static class NGUITools
{
    static AudioListener mListener;

    /// <summary>Plays the clip once on an AudioSource beside the scene's listener (adding one to the main camera when none exists).</summary>
    public static AudioSource PlaySound(AudioClip clip)
    {
        if (clip == null) return null;
        if (mListener == null || !mListener.enabled || !mListener.gameObject.activeInHierarchy)
        {
            mListener = Object.FindObjectOfType<AudioListener>();
            if (mListener == null)
            {
                Camera cam = Camera.main;
                if (cam == null) cam = Object.FindObjectOfType<Camera>();
                if (cam == null) return null;
                mListener = cam.gameObject.AddComponent<AudioListener>();
            }
        }
        AudioSource source = mListener.GetComponent<AudioSource>();
        if (source == null) source = mListener.gameObject.AddComponent<AudioSource>();
        source.PlayOneShot(clip, 1f);
        return source;
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    /// <summary>A copy of prefab (named as Instantiate names it) under parent, at the parent's origin, on the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab) as GameObject;
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    /// <summary>Destroys the object at the end of the frame; a GameObject leaves its parent at once.</summary>
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        GameObject go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        Object.Destroy(obj);
    }

    /// <summary>The first T on go or one of its parents, active or not.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }
}
