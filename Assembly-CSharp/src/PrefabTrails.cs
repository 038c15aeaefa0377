/*
 * Implements a melee weapon trail with particle systems. Start gathers the children named "1", "2"
 * and so on up to the child count, and SetEmit plays the one whose number matches the strike. The
 * array and owner setters ignore their values.
 */
using QuaneRel.Db;
using UnityEngine;
using System.Collections.Generic;
using UnityClient.Heroes.Models;

    
public class PrefabTrails : MonoBehaviour, UnityClient.IMeleeWeaponTrail {
  
    private List<ParticleSystem> trails;
    
    void Start()
    {
        trails = new List<ParticleSystem>();
        for (int i = 1; i < transform.childCount+1; i++)
        {
            trails.Add(transform.FindChild(i.ToString()).GetComponent<ParticleSystem>());    
        }
    }
    
    #region IMeleeWeaponTrail implementation
    public bool[] EmitsStrikes {
        set {
        }
    }

    public float[] EmitsStrikesTime {
        set {
        }
    }

    public Hero Owner {
        set {
        }
    }

    /// <summary>
    /// strikeNumber is 1-based: zero or less, a number past the list, or a list not yet filled by
    /// Start plays nothing. For example, strike 2 plays child "2".
    /// </summary>
    public void SetEmit (int strikeNumber)
    {
        if(strikeNumber > 0)
        {
            strikeNumber--;
            if(trails!=null && strikeNumber < trails.Count && trails[strikeNumber] != null)
            {
                trails[strikeNumber].Play();
            }
        }
    }
    #endregion

}
