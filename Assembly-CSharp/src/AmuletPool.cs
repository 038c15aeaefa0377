/*
 * Keeps a scene-wide pool of amulet views taken from this object's children and shows one amulet
 * at a time by name. Awake publishes the pool through Instance and fills the list. ShowAmulet
 * first releases the amulet shown last, then positions and activates the one requested.
 */
using System.Collections.Generic;
using SimpleLogger;
using UnityClient;
using UnityEngine;

public class AmuletPool : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the pool awakened most recently is the one other code reaches.
    /// </summary>
    public static AmuletPool Instance;
    private AmuletView _currentAmulet;

    private readonly List<AmuletView> _amulets = new List<AmuletView>();

    void Awake()
    {
        Instance = this;
        InitAavailableObjects();
    }

    void InitAavailableObjects()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            var amulet = transform.GetChild(i).GetComponent<AmuletView>();
            _amulets.Add(amulet);
        }
        SimpleLogger.Logger.Log("Objects count = " + _amulets.Count, false);
    }

    /// <summary>
    /// The transform parameter hides the component's own transform inside this method. Lookup
    /// compares GameObject names exactly, and with duplicate names the first child in hierarchy
    /// order wins.
    /// </summary>
    public void ShowAmulet(string name, Uniject.ITransform transform)
    {
        if (_currentAmulet != null)
        {
            _currentAmulet.HandleRelease();
        }

        var amulet = _amulets.Find(am => am.name.Equals(name));
        if (amulet != null)
        {
            amulet.CalcPosition(transform);
            amulet.HandleGet();
            _currentAmulet = amulet;
        }
        else
        {
            SimpleLogger.Logger.Log(SimpleLogger.Logger.Level.Error, "Amulet " + name + " doesn't exist", false);
        }
    }
} 
