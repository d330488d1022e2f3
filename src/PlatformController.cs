/*
 * Every frame, keeps the train object active only while this object is within MaxDistance units of
 * the main camera. The distance is measured in the XY plane.
 */
using UnityEngine;

public class PlatformController : MonoBehaviour
{
    [SerializeField] private GameObject train;
    private Camera camera;

    /// <summary>
    /// Static, so one value is shared by every instance. For example, with the default 25, a camera
    /// 30 units away hides the train.
    /// </summary>
    public static int MaxDistance = 25;

    private float currentDistance;

    private void Start()
    {

        camera = Camera.main;
    }

    private void Update()
    {
        var cameraPos = camera.transform.position;

        // Both points get z = 0, so depth difference between camera and platform does not count
        // toward the distance.
        Vector3 cp = new Vector3(cameraPos.x, cameraPos.y, 0f);

        var curPos = transform.position;
        Vector3 mp = new Vector3(curPos.x, curPos.y, 0);        

        currentDistance = Vector3.Distance(cp, mp);

        if(currentDistance > MaxDistance)
        {
            train.gameObject.SetActive(false);
        }
        else
        {
            train.gameObject.SetActive(true);
        }
    }
}
