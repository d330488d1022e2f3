/*
 * Fills a vertical list by cloning an item prefab ten times. It then scrolls the ScrollRect to
 * whichever ScrollViewItem is selected by mapping that item's list index onto the vertical
 * normalized position.
 */
using System.Collections.Generic;
using Core.Scripts.MainMenu;
using UnityEngine;
using UnityEngine.UI;

public class ScrollViewNavigation : MonoBehaviour
{
    [SerializeField] private RectTransform container;

    [SerializeField] private ScrollRect scrollRect;

    [SerializeField] private RectTransform itemRectPrefab;

    private void Start()
    {
        for (var i = 0; i < 10; i++)
        {
            Instantiate(itemRectPrefab.gameObject, itemRectPrefab.transform.parent);
        }

        // Only items under container are collected, so the clones count only if the prefab's
        // parent lies within container.
        var childViewItems = container.GetComponentsInChildren<ScrollViewItem>();
        viewItems.AddRange(childViewItems);

        foreach (var childViewItem in childViewItems)
        {
            childViewItem.OnSelected += (scrollViewItem, buttonGo, data) =>
            {
                // Index 0 maps to 1 (the top) and the last index maps to 0 (the bottom); with 11
                // items, index 5 gives 1 - 5/10 = 0.5.
                var normalizedPosition = 1 - viewItems.IndexOf(scrollViewItem) / (float)(viewItems.Count - 1);
                scrollRect.verticalNormalizedPosition = normalizedPosition;
            };
        }
    }

    private void Update()
    {
    }

    private readonly List<ScrollViewItem> viewItems = new();
}
