/*
 * A cell view holding the name and story texts, the story text animator, and the story-line and
 * spacer objects that StoryLog fills for each entry.
 */
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;

public class StoryLogView : EnhancedScrollerCellView
{
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Story;
    public TextAnimator StoryAnimator;
    public GameObject StoryLine;
    public GameObject Space;
}
