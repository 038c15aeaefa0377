/*
 * The manager hands a target to the first HeroDetailCamera in its list that reports Free, and logs
 * an error when none does. Focus marks a camera busy. It stores a look point half a unit above the
 * target and a position one unit up and one unit back along world z. Update then eases toward that
 * position and faces the point once the squared distance drops below 0.1, about 0.32 units. Reset
 * marks the camera free, which stops its Update, and the camera stays where it was.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuaneRel.Heroes.DetailCameras
{
    public class DetailViewManager : MonoBehaviour
    {
        public List<HeroDetailCamera> DetailCameras;

        public void Focus(Transform transform)
        {
            // List.Find returns the first match in list order, or null if none matches.
            var camera = DetailCameras.Find(c => c.Free);
            if (camera != null)
            {
                camera.Focus(transform);
            }
            else
            {
                Debug.LogError("All cameras are busy");
            }
        }
    }

    public class HeroDetailCameraSettings
    {
        readonly Rect _profilePixelRect;
        readonly Rect _ordenProfileLeftPixelRect;
    }

    public class HeroDetailCamera : MonoBehaviour
    {
        Transform _transform;
        Camera _camera;

        Vector3 _focusPosition;
        Vector3 _focusPoint;

        void Awake()
        {
            _transform = transform;
            _camera = GetComponent<Camera>();
            Free = true;
        }

        public void SetPixelRect(Rect pixelRect)
        {
            GetComponent<Camera>().pixelRect = pixelRect;
        }

        public void Focus(Transform transform)
        {
            Free = false;
            _focusPoint = transform.position + Vector3.up * 0.5f;
            _focusPosition = transform.position + new Vector3(0, 1f, -1f);
        }

        public void Reset()
        {
            Free = true;
        }

        public bool Free { get; private set; }

        void Update()
        {
            if (Free)
            {
                return;
            }

            // Each frame covers deltaTime*5 of the remaining gap.
            _transform.position = Vector3.Lerp(_transform.position, _focusPosition, Time.deltaTime * 5);
            // Until it is close, the camera keeps its earlier orientation. After that it calls
            // LookAt every frame.
            if ((_focusPosition - _transform.position).sqrMagnitude < 0.1f)
            {
                _transform.LookAt(_focusPoint);
            }
        }
    }
}
