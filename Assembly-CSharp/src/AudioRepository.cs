/*
 * ScriptableObject asset holding one serialized Repository, which GetRepository returns.
 */
using UnityEngine;

[System.Serializable]
public class AudioRepository : ScriptableObject
{
    [SerializeField]
    protected Repository repository;

    public Repository GetRepository()
    {
        return repository;
    }
}
