/*
 * Holds a scene-wide instance of a camera rig whose child cameras show hero models. Start collects
 * the child cameras so HideAllCameras can disable them, and ShowHeroes enables the camera on the
 * child named by each hero's index. Two helpers compute jittered or circle-offset positions.
 */
using System;
using QuaneRel.Db.Model.Entities;
using Ninject;
using UnityEngine;


using QuaneRel.Db;
using QuaneRel.Db.Model;
using EZData;

public class OrdenCameraManager : MonoBehaviour
{
    public static OrdenCameraManager Instance;
    public int ANGLE_DIAPASON = 5;
    public float RADIUS = 0.65f;
    public float CAMERA_HEIGHT = 0.65f;
    public Transform IdleHerosHolder;

    private Camera[] cameras;
    private Transform[] heroPositions;
    
    private void Awake()
    {
        Instance = this;
    }
    
    void Start()
    {
        cameras = GetComponentsInChildren<Camera>();
    
    }
    
    public void HideAllCameras()
    {
        foreach(Camera camera in cameras)
        {
            camera.GetComponent<Camera>().enabled = false;
        }
    }
    
    public void ShowProfileHero(CharacterPublicInfoHolder charactersToShow)
    {
    }
    
    
    public void ShowHeroes(User.PublishedInfo[] charactersToShow)
    {
        if(charactersToShow!=null)
        {
            for(int i = 0; i < charactersToShow.Length; i++)
            {
                // Children must be named "0", "1" and so on, one per entry in charactersToShow.
                Transform heroTransform = transform.FindChild(i.ToString());
                heroTransform.GetComponent<Camera>().enabled = true;
    
                int angle = UnityEngine.Random.Range(-ANGLE_DIAPASON, ANGLE_DIAPASON);
            }
        }    
    }
    
    /// <summary>
    /// Shifts x and z each by up to 0.2 units in either direction and keeps y.
    /// </summary>
    private Vector3 RandomizePostion(Vector3 pos)
    {
        Vector3 result = new Vector3(pos.x +  UnityEngine.Random.Range(-0.2f, 0.2f), pos.y, pos.z + UnityEngine.Random.Range(-0.2f, 0.2f));
        return result;
    }
    
    /// <summary>
    /// Rotates the horizontal direction from pos to center by angle radians about the y axis,
    /// scales it to radius, raises it by CAMERA_HEIGHT and adds pos. Example: pos at the origin,
    /// center (1,0,0), angle 0 and the default values give (0.65, 0.65, 0).
    /// </summary>
    private Vector3 RandomizePostionCircle(Vector3 pos, Vector3 center, float radius, float angle)
    {
        Vector3 dir = center - pos;
        Vector3 rotated = new Vector3(dir.x * Mathf.Cos(angle) - dir.z * Mathf.Sin(angle), 0, dir.x * Mathf.Sin(angle) + dir.z * Mathf.Cos(angle));
        rotated *= radius / rotated.magnitude;
        rotated.y += CAMERA_HEIGHT;
        rotated += pos;
        return rotated;
    }
    
    void OnDestroy()
    {
        // Clearing Instance lets later lookups see that the manager is gone.
        Instance = null;
    }
    
}
