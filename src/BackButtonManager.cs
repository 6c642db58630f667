using System.Collections.Generic;
using UnityEngine;

public class BackButtonManager : MonoBehaviour
{
    /// <summary>
    /// Static, so the history survives scene changes and is shared by all instances.
    /// </summary>
    public static List<string> viewHistoryList = new List<string>();

    public static string _lastView = string.Empty;

    void Start()
    {
    }

    private void Update()
    {
        // Records a view only when it changes, so the same view is never added twice in a row.
        if (_lastView != UnityHelpers.MonoSingleton<UIMap>.instance.CurrentView)
        {
            viewHistoryList.Add(UnityHelpers.MonoSingleton<UIMap>.instance.CurrentView);
            _lastView = UnityHelpers.MonoSingleton<UIMap>.instance.CurrentView;

            // On reaching 11 entries, the history is cut to its last 3.
            if (viewHistoryList.Count > 10)
            {
                viewHistoryList.RemoveRange(0, viewHistoryList.Count - 3);
            }
        }
    }

    /// <summary>
    /// The last entry is the current view, so the one before it is the previous view. Both are
    /// removed, and the back view is added again as a new entry once it is shown.
    /// </summary>
    public void GoBack()
    {
        if (viewHistoryList.Count > 1)
        {
            string prevView = viewHistoryList[viewHistoryList.Count - 2];
            viewHistoryList.RemoveRange(viewHistoryList.Count - 2, 2);
            UIMap.Show(prevView);
        }
    }
}
