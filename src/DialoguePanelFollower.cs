/*
 * Keeps a UI panel over a world-space target. The target's position plus WorldOffset goes through
 * the main camera's viewport into DialogueCanvas units, and RectOffset is added to the result.
 * Update places the panel again every frame while targetFollow is set, and SetTargetFollow places
 * it at once. GetScreenPos clamps x so that the panel's half-width stays inside the canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialoguePanelFollower : MonoBehaviour
{
    Camera targetCamera;
    public Transform targetFollow;

    [SerializeField] RectTransform DialogueCanvas;
    protected RectTransform panel;

    public Vector3 WorldOffset = Vector3.zero;
    public Vector2 RectOffset = Vector2.zero;

    // Start is called before the first frame update
    public virtual void Start()
    {
        panel = GetComponent<RectTransform>();
        targetCamera = Camera.main;
    }

    // Update is called once per frame
    public virtual void Update()
    {
        if (targetFollow != null)
        {
            SetCharacterTalkPosition(targetFollow.position + WorldOffset);
        }
    }

    public void SetTargetFollow(Transform transform)
    {
        if (transform != null)
        {
            targetFollow = transform;
            SetCharacterTalkPosition(targetFollow.position + WorldOffset);
        }
    }

    public void SetCharacterTalkPosition(Vector3 worldPosition)
    {
        // The camera and panel are also fetched here when missing, so SetTargetFollow can place
        // the panel even if it is called before Start.
        if (targetCamera == null)
        {
            targetCamera = Camera.main;
        }

        if (panel == null)
        {
            panel = GetComponent<RectTransform>();
        }

        if (targetCamera != null)
        {
            panel.anchoredPosition = GetScreenPos(worldPosition) + RectOffset;
        }
    }

    protected Vector2 GetScreenPos(Vector3 worldPosition)
    {
        Vector3 VpPosition = targetCamera.WorldToViewportPoint(worldPosition);

        //xPos cannot less than half of sizeDelta.x
        //assuming parent of this panel is DialogueCanvas

        float xPos = DialogueCanvas.sizeDelta.x * VpPosition.x;
        // Example: a canvas 1000 wide, a panel 200 wide and viewport x 0.95 give 950; 950+100
        // exceeds 1000, so x becomes 900. Viewport x 0.05 gives 50; 50-100 is below 0, so x
        // becomes 100.
        if (xPos + panel.sizeDelta.x / 2 > DialogueCanvas.sizeDelta.x)
        {
            xPos = DialogueCanvas.sizeDelta.x - panel.sizeDelta.x / 2;
        }
        else if (xPos - panel.sizeDelta.x / 2 < 0)
        {
            xPos = panel.sizeDelta.x / 2;
        }

        // y is not clamped, so a target above or below the view yields a y outside the canvas
        // height.
        float yPos = DialogueCanvas.sizeDelta.y * VpPosition.y;

        return new Vector2(xPos, yPos);
    }
}
