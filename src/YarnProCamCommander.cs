using System.Collections;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

/// <summary>
/// Shakes the ProCamera2D camera and keeps the shake so a save can restore it.
/// </summary>
public class YarnProCamCommander : MonoBehaviour
{
    [System.Serializable]
    public class ShakeData
    {
        public bool IsShaking;
        /// <summary>
        /// The furthest the camera strays from its place on each axis, in world units.
        /// </summary>
        public float Strength;
    }

    [SerializeField] private ProCamera2D procam;

    public ShakeData CurrentShakeData { get; private set; } = new ShakeData();

    private Vector3 offset;
    private Vector3 shakenPosition;
    private float stopDuration;
    private float stopTimeLeft;
    private Coroutine shaking;

    public void Shake(ShakeData shakeData)
    {
        CurrentShakeData = new ShakeData { IsShaking = true, Strength = shakeData.Strength };
        stopTimeLeft = 0f;
        if (shaking == null)
        {
            shaking = StartCoroutine(Shaking());
        }
    }

    /// <summary>
    /// The shake dies down over duration; 0 puts the camera back at once.
    /// </summary>
    public void StopShake(float duration)
    {
        CurrentShakeData.IsShaking = false;
        stopDuration = stopTimeLeft = duration;
        if (duration <= 0f)
        {
            SetOffset(Vector3.zero);
        }
    }

    /// <summary>
    /// Jitters at the end of each frame, after ProCamera2D has followed its targets.
    /// </summary>
    IEnumerator Shaking()
    {
        var endOfFrame = new WaitForEndOfFrame();
        while (CurrentShakeData.IsShaking || stopTimeLeft > 0f)
        {
            yield return endOfFrame;
            var strength = CurrentShakeData.Strength;
            if (!CurrentShakeData.IsShaking)
            {
                stopTimeLeft -= Time.deltaTime;
                strength *= stopDuration > 0f ? Mathf.Clamp01(stopTimeLeft / stopDuration) : 0f;
            }

            SetOffset(new Vector3(Random.Range(-strength, strength), Random.Range(-strength, strength), 0f));
        }

        shaking = null;
    }

    private void OnDisable()
    {
        shaking = null;
    }

    private void SetOffset(Vector3 newOffset)
    {
        if (procam == null)
        {
            procam = FindObjectOfType<ProCamera2D>();
            if (procam == null)
            {
                return;
            }
        }

        // If the camera was moved since the last jitter (ProCamera2D following), that is its new
        // place; otherwise the last jitter is taken off first.
        var cameraTransform = procam.transform;
        var basePosition = Vector3.Distance(cameraTransform.position, shakenPosition) < 0.0001f ? cameraTransform.position - offset : cameraTransform.position;
        offset = newOffset;
        shakenPosition = basePosition + offset;
        cameraTransform.position = shakenPosition;
    }
}
