/*
 * Holds shared talk state for other code to read and set: whether a conversation is running,
 * whether it auto-advances, and the wait before auto-advance. Nothing in this class acts on these
 * values itself.
 */
using UnityEngine;

public class MainTalkController : MonoBehaviour
{
    private static MainTalkController _instance;
    /// <summary>
    /// The first access finds the instance in the scene and caches it; while none exists, every
    /// access searches again and returns null.
    /// </summary>
    public static MainTalkController Instance { get => _instance == null ? _instance = FindObjectOfType<MainTalkController>() : _instance; }
    private bool _isTalking = false;
    public bool IsTalking => _isTalking;

    private bool _isAutoTalking = false;
    public bool IsAutoTalking => _isAutoTalking;

    public float autoTalkAfterWaitSeconds = 0f;
    public float AutoTalkAfterWaitSeconds => autoTalkAfterWaitSeconds;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetIsTalking(bool isTalking)
    {
        _isTalking = isTalking;
    }

    public void SetAutoTalking(bool isAutoTalking)
    {
        _isAutoTalking = isAutoTalking;
    }

    public void SetAutoTalkAfterWait(float waitTime)
    {
        autoTalkAfterWaitSeconds = waitTime;
    }
}
