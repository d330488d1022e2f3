// See:
//   http://answers.unity.com/answers/1466435/view.html
//   https://stackoverflow.com/questions/17586046/how-to-force-refresh-of-layoutelements-content
//   http://forum.unity.com/threads/bug-contentsizefitter-and-layout-rebuild-with-disabled-rect-transform.396635/#post-3350546
using UnityEngine;
using UnityEngine.UI;

public static class UIX
{
    /// <summary>
    /// Forces all canvases to update, then walks the hierarchy under xform depth first, so each
    /// child's layout and size are recalculated before its parent's.
    /// </summary>
    public static void UpdateLayout(Transform xform)
    {
        // 子から親に向かってレイアウトを更新する
        Canvas.ForceUpdateCanvases();
        UpdateLayout_Internal(xform);
    }

    private static void UpdateLayout_Internal(Transform xform)
    {
        if (xform == null || xform.Equals(null))
        {
            return;
        }
        // 子に向かってUpdateLayout_Internalを実行する
        for (int i = 0; i < xform.childCount; i++)
        {
            UpdateLayout_Internal(xform.GetChild(i));
        }

        // 自身のレイアウトを更新する
        var layoutGroups = xform.GetComponents<LayoutGroup>();
        foreach (var layoutGroup in layoutGroups)
        {
            layoutGroup.CalculateLayoutInputHorizontal();
            layoutGroup.CalculateLayoutInputVertical();
        }

        // Fitters run after the layout groups on the same object, so they size it from the inputs
        // just calculated.
        var contentSizeFitters = xform.GetComponents<ContentSizeFitter>();
        foreach (var contentSizeFitter in contentSizeFitters)
        {
            contentSizeFitter.SetLayoutHorizontal();
            contentSizeFitter.SetLayoutVertical();
        }
    }
}
