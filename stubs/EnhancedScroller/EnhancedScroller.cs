// Stand-in for EnhancedScroller (EnhancedUI.EnhancedScroller): a recycling list of cell views fed by a delegate.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
        public int dataIndex;
        public int cellIndex;
    }

    public class EnhancedScroller : MonoBehaviour
    {
        public enum TweenType { immediate }
        public enum LoopJumpDirectionEnum { Closest }

        public IEnhancedScrollerDelegate Delegate { get; set; }
        /// <summary>
        /// Here this is a plain value, so setting it moves no cell view. EnhancedScroller's setter
        /// scrolls its ScrollRect.
        /// </summary>
        public float ScrollPosition { get; set; }

        readonly List<float> sizes = new List<float>();
        readonly List<float> offsets = new List<float>();
        readonly List<EnhancedScrollerCellView> active = new List<EnhancedScrollerCellView>();
        readonly List<EnhancedScrollerCellView> recycled = new List<EnhancedScrollerCellView>();
        readonly Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView> prefabOf = new Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView>();

        float ScrollSize => Math.Max(0, (offsets.Count == 0 ? 0 : offsets[^1] + sizes[^1]) - GetComponent<RectTransform>().sizeDelta.y);

        public void ReloadData()
        {
            foreach (var v in active) if (v != null) { v.gameObject.SetActive(false); recycled.Add(v); }
            active.Clear();
            sizes.Clear();
            offsets.Clear();
            if (Delegate == null) return;
            int count = Delegate.GetNumberOfCells(this);
            float offset = 0;
            for (int i = 0; i < count; i++)
            {
                offsets.Add(offset);
                sizes.Add(Delegate.GetCellViewSize(this, i));
                offset += sizes[i];
            }
            // Every cell gets a view at once, with cellIndex equal to dataIndex. EnhancedScroller
            // creates views only for visible cells and recycles them while scrolling.
            for (int i = 0; i < count; i++)
            {
                var view = Delegate.GetCellView(this, i, i);
                if (view == null) continue;
                view.dataIndex = view.cellIndex = i;
                var rect = view.GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -offsets[i]);
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, sizes[i]);
                view.gameObject.SetActive(true);
                active.Add(view);
            }
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            var view = recycled.Find(v => v != null && prefabOf[v] == cellPrefab);
            if (view != null) recycled.Remove(view);
            else prefabOf[view = Instantiate(cellPrefab, transform)] = cellPrefab;
            return view;
        }

        /// <summary>
        /// useSpacing, tweenType, tweenTime and loopJumpDirection are ignored, so the jump is
        /// always immediate.
        /// </summary>
        public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0, float cellOffset = 0, bool useSpacing = true,
            TweenType tweenType = TweenType.immediate, float tweenTime = 0f, Action jumpComplete = null,
            LoopJumpDirectionEnum loopJumpDirection = LoopJumpDirectionEnum.Closest)
        {
            if (offsets.Count > 0)
            {
                int i = Math.Clamp(dataIndex, 0, offsets.Count - 1);
                float pos = offsets[i] + cellOffset * sizes[i] - scrollerOffset * GetComponent<RectTransform>().sizeDelta.y;
                ScrollPosition = Math.Clamp(pos, 0, ScrollSize);
            }
            jumpComplete?.Invoke();
        }
    }
}
