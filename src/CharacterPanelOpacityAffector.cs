/*
 * Extends the panel follower to fade a canvas group as the panel nears the object tagged Player,
 * which is looked up once after the base class has set up the panel and camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterPanelOpacityAffector : DialoguePanelFollower
{
    [SerializeField] CanvasGroup canvasGroup;
    public GameObject MainCharacterTarget;

    public override void Start()
    {
        base.Start();
        MainCharacterTarget = GameObject.FindGameObjectWithTag("Player");
    }

    public override void Update()
    {
        base.Update();

        if (MainCharacterTarget != null)
        {
            float dist = Vector2.Distance(GetScreenPos(MainCharacterTarget.transform.position), panel.anchoredPosition);
            // Alpha changes only inside one canvas unit: a distance of 0.25 gives alpha 0.75, and
            // farther distances leave the last alpha in place.
            if (dist < 1.0f)
            {
                canvasGroup.alpha = 1 - dist;
            }
        }
    }
}
