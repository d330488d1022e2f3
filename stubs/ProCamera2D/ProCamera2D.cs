// Stand-in for ProCamera2D (Com.LuisPedroFonseca.ProCamera2D): follows the average x/y of its targets.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    [System.Serializable]
    public class CameraTarget
    {
        public Transform TargetTransform;
    }

    public class ProCamera2D : MonoBehaviour
    {
        public List<CameraTarget> CameraTargets = new List<CameraTarget>();

        public CameraTarget AddCameraTarget(Transform targetTransform)
        {
            var target = new CameraTarget { TargetTransform = targetTransform };
            CameraTargets.Add(target);
            return target;
        }

        public void MoveCameraInstantlyToPosition(Vector2 cameraPos)
        {
            transform.position = new Vector3(cameraPos.x, cameraPos.y, transform.position.z);
        }

        void Update()
        {
            float x = 0, y = 0;
            int n = 0;
            foreach (var t in CameraTargets)
            {
                if (t.TargetTransform == null) continue;
                x += t.TargetTransform.position.x;
                y += t.TargetTransform.position.y;
                n++;
            }
            // The camera snaps straight to the plain average every frame. ProCamera2D weighs
            // targets by their influence and eases toward them.
            if (n > 0) MoveCameraInstantlyToPosition(new Vector2(x / n, y / n));
        }
    }
}
