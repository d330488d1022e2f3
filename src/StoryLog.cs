/*
 * Keeps a scrolling history of Yarn dialogue lines for an EnhancedScroller. Line-start events from
 * the DialogueUI append lines to Logs, skipping IDs already logged and adding a spacer between
 * dialogues. The scroller, with this object as its delegate, then asks for the cell count, heights
 * and views. Names and texts are parsed from the localized line and cached by line ID, while
 * heights are measured on a hidden reference cell and cached per language. A language change
 * rebuilds the text cache and reloads the scroller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Core.Scripts.Log;
using DG.Tweening;
using EnhancedUI.EnhancedScroller;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Yarn;
using Yarn.Unity;
using LocalizationManager = I2.Loc.LocalizationManager;

public class StoryLog : MonoBehaviour, IEnhancedScrollerDelegate
    {
		[SerializeField]
        private DialogueUI dialogueUI;
		[SerializeField]
        private Canvas canvas;
		[SerializeField]
        private ScrollRect sc;
		[SerializeField]
        private CanvasGroup canvasGroup;
		[SerializeField]
        private RectTransform container;

		private TextMeshProUGUI referenceText;
		private TextAnimator referenceTextAnimator;

		
		[SerializeField]
		private ScrollNavigator scrollNavigator;
        public EnhancedScroller scroller;
        public EnhancedScrollerCellView storyLogViewPrefab;

		[SerializeField]
		private GameObject referenceContainer;
		
		private void Awake()
		{
			// This reference copy never joins the scroller; its text and animator serve only to
			// measure rendered heights in GetCellViewSize.
			var refInstance = Instantiate(storyLogViewPrefab.gameObject, referenceContainer.transform).GetComponent<StoryLogView>();
			referenceText = refInstance.Story;
			referenceTextAnimator = refInstance.StoryAnimator;

			CurrentLanguage = LocalizationManager.CurrentLanguageCode;
			// The event is static, so OnDestroy must remove the handler or the manager would keep
			// calling a destroyed component.
			LocalizationManager.OnLocalizeEvent += OnLocalizeEvent;
		}
		
		private void OnDestroy()
		{
			LocalizationManager.OnLocalizeEvent -= OnLocalizeEvent;
		}
		
		
		[System.Serializable]
		public class LocalizedLine
		{
			public string ID;
			public string Name;
			public string Story;
		}
		
		public string CurrentLanguage = "en";
		/// <summary>
		/// The list index is both the scroller's data index and the key of the cached heights, and
		/// the shown code only ever appends.
		/// </summary>
		public List<Line> Logs = new List<Line>();
		/// <summary>
		/// Holds only real line IDs already logged; spacers are never added here.
		/// </summary>
		public HashSet<string> MemoedLogIds = new HashSet<string>();
		/// <summary>
		/// Maps a language code to a table of data index to measured cell height, so switching back
		/// to an earlier language reuses its heights.
		/// </summary>
		public Dictionary<string, Dictionary<int, float>> LangLogViewHeights = new Dictionary<string, Dictionary<int, float>>();
		public bool Interactable => canvasGroup.interactable;
		
		/// <summary>
		/// Maps a line ID to its resolved name and text; the map is cleared and rebuilt whenever
		/// the language changes.
		/// </summary>
		public Dictionary<string, LocalizedLine> LocalizedStoryLines = new Dictionary<string, LocalizedLine>();
		
		
		private void OnLocalizeEvent()
		{
			CurrentLanguage = LocalizationManager.CurrentLanguageCode;
			
			ReloadLocalizedStoryLines();
		}
		
		

        private void Start()
        {
	        // The delegate must be set before the first reload, because ReloadData queries it for
	        // the count, sizes and views.
	        scroller.Delegate = this;
	        ResizeScroller();

	        dialogueUI.onLineStartData.AddListener(OnLineStartData);
	        dialogueUI.onDialogueStart.AddListener(OnDialogueStart);
	        dialogueUI.onDialogueEnd.AddListener(OnDialogueEnd);
		}
		
		void OnDialogueStart()
		{
			// A spacer is added only when something is already logged, so the first dialogue
			// starts without a gap.
			if (Logs.Count > 0)
			{
				AddLog(new Yarn.Line()
				{
					ID = "--space--"
				}, null);
			}
		}

		void OnDialogueEnd()
		{
		}

		private void OnLineStartData(Yarn.Line line, ILineLocalisationProvider localisationProvider)
		{
			AddLog(line, localisationProvider);
		}

		public ILineLocalisationProvider currentLocalisationProvider;
		
		public CharacterNamesData characterNamesData;

		public void AddLog(Yarn.Line line, ILineLocalisationProvider localisationProvider)
		{
			if (localisationProvider != null)
			{
				// A null provider, as spacers pass, keeps the previous one for later lookups.
				currentLocalisationProvider = localisationProvider;
			}
			
			scroller.ScrollPosition = 0;
			
			GetNameAndStory(line, out var name, out var story);

			var character = characterNamesData.GetStoryCharacter(name);
			
			
			// Because && binds tighter than ||, a real line needs a name, a text and a known
			// character, while a spacer passes on its name alone.
			if (name != "-" && story != "-" && character != null || name == "--space--")
			{
				if (line.ID != "--space--")
				{
					// A replayed line whose ID was already seen is not added again, but the view
					// still jumps to the newest entry.
					if (!MemoedLogIds.Contains(line.ID))
					{
						this.MemoedLogIds.Add(line.ID);
						Logs.Add(line);
					
						ResizeScroller();
					
						scroller.JumpToDataIndex(Logs.Count - 1, 1, 1, true, EnhancedScroller.TweenType.immediate, 0, null, EnhancedScroller.LoopJumpDirectionEnum.Closest);
					}
					else
					{
						scroller.JumpToDataIndex(Logs.Count - 1, 1, 1, true, EnhancedScroller.TweenType.immediate, 0, null, EnhancedScroller.LoopJumpDirectionEnum.Closest);
					}
				}
				else
				{
					// This requires Logs to hold at least one entry. A spacer is appended only
					// when the last entry is not already one, so repeated dialogue starts leave a
					// single gap.
					if (Logs[Logs.Count - 1].ID != "--space--")
					{
						Logs.Add(line);
						ResizeScroller();
						scroller.JumpToDataIndex(Logs.Count - 1, 1, 1, true, EnhancedScroller.TweenType.immediate, 0, null, EnhancedScroller.LoopJumpDirectionEnum.Closest);
					}
					else
					{
						scroller.JumpToDataIndex(Logs.Count - 1, 1, 1, true, EnhancedScroller.TweenType.immediate, 0, null, EnhancedScroller.LoopJumpDirectionEnum.Closest);
					}
				}
			}
		}

		
		private void ResizeScroller()
		{
			var rect = scroller.GetComponent<RectTransform>();
			var sizeDelta = rect.sizeDelta;
			// The two assignments leave the size unchanged; ReloadData then re-queries the
			// delegate for the count and sizes.
			rect.sizeDelta = new Vector2(sizeDelta.x, float.MaxValue);
			rect.sizeDelta = sizeDelta;
			scroller.ReloadData();
		}
		
		
		private void GetNameAndStory(Yarn.Line line, out string charName, out string charStory)
		{
			// Without a provider nothing can be localized, so both outputs are empty.
			if (currentLocalisationProvider == null)
			{
				charName = string.Empty;
				charStory = string.Empty;
				return;
			}
			
			if (line.ID == "--space--")
			{
				charName = "--space--";
				charStory = "--space--";
				return;
			}
			
			var textForLine = currentLocalisationProvider.GetLocalisedTextForLine(line);

			if (textForLine == null)
			{
				// "-" marks a line with no text; AddLog rejects entries whose name or text is "-".
				charName = "-";
				charStory = "-";
				return;
			}
			
			// The lazy first group stops at the first colon and the last group takes the rest, so
			// "Bob : meet at 3:00" yields the name "Bob" and the text "meet at 3:00".
			var match = Regex.Match(textForLine, "(.+?)(\\s*)(:)(\\s*)(.*)");
			string name = "";
			string story = "";
			// A text without a colon fails to match, and its groups then read as empty strings,
			// which leaves both name and text empty.
			if (match.Groups.Count > 1)
			{
				name = match.Groups[1].Value;
				story = match.Groups[5].Value;
			}
			else
			{
				story = textForLine;
			}

			charName = name;
			charStory = story;
		}

		private void FillString(Yarn.Line line, out string charName, out string charStory)
		{
			// Unlike in GetNameAndStory, the spacer test comes before the provider test, so
			// spacers resolve even before any provider is known.
			if (line.ID == "--space--")
			{
				charName = "--space--";
				charStory = "--space--";
				return;
			}
			
			if (currentLocalisationProvider == null)
			{
				charName = "-";
				charStory = "-";
				return;
			}
			
			// Entries are added only after this lookup misses, so the Add below never meets a
			// duplicate ID.
			if (LocalizedStoryLines.TryGetValue(line.ID, out var localizedLine))
			{
				charName = localizedLine.Name;
				charStory = localizedLine.Story;
			}
			else
			{
				GetNameAndStory(line, out var name, out var story);

				var character = characterNamesData.GetStoryCharacter(name);

				if (character == null)
				{
					// Lines with no matching character are not cached, so they are parsed again on
					// every call.
					charName = "-";
					charStory = "-";
					return;
				}
				
				string logName = "";

				// With no language code, the first CharacterNames entry is used, or an empty name
				// if that list is empty.
				if (string.IsNullOrEmpty(CurrentLanguage))
				{
					if (character.CharacterNames.Count > 0)
					{
						logName = character.CharacterNames[0].LogName;
					}
				}
				else
				{
					// On a miss, TryGetValue sets logName to null. If no CharacterNames entry has
					// this language, the name stays null, and GetCellView shows it as an empty
					// label.
					if (!character.CharacterNameMemo.TryGetValue(CurrentLanguage, out logName))
					{
						var cname = character.CharacterNames.FirstOrDefault(x => x.Language == CurrentLanguage);
						if (cname != null)
						{
							logName = cname.LogName;
							character.CharacterNameMemo.Add(CurrentLanguage, cname.LogName);
						}
					}
				}

				
				charName = logName;
				charStory = story;
				
				LocalizedStoryLines.Add(line.ID, new LocalizedLine()
				{
					ID = line.ID,
					Name = charName,
					Story = story
				});
			}
		}

		private void ReloadLocalizedStoryLines()
		{
			// Clearing first forces every log to be re-resolved in the new language; the loop only
			// warms the cache and discards its outputs.
			LocalizedStoryLines.Clear();

			for (int i = 0; i < Logs.Count; i++)
			{
				FillString(Logs[i], out var name, out var story);
			}
			
			scroller.ReloadData();
			ScrollToBottom();
		}
		
		
		[ContextMenu("Scroll to bottom")]
		public void ScrollToBottom()
		{
			UIX.UpdateLayout(canvas.transform);
			Canvas.ForceUpdateCanvases();
			sc.verticalScrollbar.value = 0f;
			Canvas.ForceUpdateCanvases();
		}
		
		public int GetNumberOfCells(EnhancedScroller scroller)
		{
			return Logs.Count;
		}

		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
		{
			// The table for the current language is created on first use.
			if (!LangLogViewHeights.TryGetValue(CurrentLanguage, out var heights))
			{
				heights = new Dictionary<int, float>();
				LangLogViewHeights.Add(CurrentLanguage, heights);
			}
			
			if (heights.TryGetValue(dataIndex, out var value))
			{
				return value;
			}
			
			FillString(Logs[dataIndex], out var name, out var story);

			if (name == "--space--" && story == "--space--")
			{
				// Spacer cells have a fixed height of 100 and are not stored in the table.
				return 100;
			}

			// Only the story text is laid out on the hidden reference text, after the animator
			// syncs and both meshes refresh, and its rendered height becomes the cell height. For
			// example, index 4 in "en" is measured once and later read back from
			// LangLogViewHeights["en"][4].
			referenceText.text = story;
			
			referenceTextAnimator.SyncText(story);
			referenceTextAnimator.ForceMeshRefresh();
			referenceText.ForceMeshUpdate();
			
			referenceText.text = referenceText.text;
			var v = referenceText.GetRenderedValues();
			heights.Add(dataIndex, v.y);
			return v.y;
		}
		
		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			// The scroller reuses a recycled view of this prefab when one is free; if the view is
			// not a StoryLogView, the cast gives null and null is returned.
			var cellView = scroller.GetCellView(storyLogViewPrefab) as StoryLogView;

			if (cellView != null)
			{
				FillString(Logs[dataIndex], out var name, out var story);

				// Both branches set every toggled object, so a recycled view never keeps a state
				// left over from a previous entry.
				if (name == "--space--" && story == "--space--")
				{
					cellView.StoryLine.SetActive(false);
					cellView.Space.SetActive(true);
				}
				else
				{
					cellView.StoryLine.SetActive(true);
					cellView.Name.text = name ?? "";
					cellView.Story.text = story;
					cellView.Space.SetActive(false);
				}
			}

			return cellView;
		}
		
		public void Show()
        {
	        container.anchoredPosition = new Vector2(0, -50);
	        // Random.Range with int arguments excludes the upper bound, so the tilt is a whole
	        // number of degrees from -5 to 4.
	        container.localRotation = Quaternion.Euler(0,0, Random.Range(-5, 5));
	        canvasGroup.interactable = true;
	        canvasGroup.transform.localPosition = new Vector3(0,0,0);

	        // SetUpdate(true) runs both 0.3 second tweens independently of Time.timeScale, so the
	        // panel animates in even when timeScale is 0.
	        container.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.OutQuart).SetUpdate(true);
	        container.DORotate(Vector3.zero, 0.3f).SetEase(Ease.OutQuart).SetUpdate(true);
        }

		public void Hide()
        {
	        canvasGroup.interactable = false;
	        // The panel is hidden by moving it 1000 units up and disabling interaction, not by
	        // deactivating it; Show moves it back to the origin.
	        canvasGroup.transform.localPosition = new Vector3(0,1000,0);
        }


    }
