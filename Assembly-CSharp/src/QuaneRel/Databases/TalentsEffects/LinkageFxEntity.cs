/*
 * Serializable records that link server talent ids to self and target effects. HasId matches an id
 * against ServerIds, HasProjectile tells whether a projectile is set, and an explicit string cast
 * summarizes the effect ids for display.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using QuaneRel.Databases.Base;
using UnityEngine;

namespace QuaneRel.Databases.TalentsEffects
{
	[Serializable]
	public struct VFXLink{
		public int Id;
		public float Duration;
		public string AnchorName;
		public string Child;
		public string SwitchingMaterial;

		public override string ToString(){
			// Example: Id 5 with AnchorName hand formats as "5 to hand".
			return string.Format("{0} to {1}", Id, AnchorName);
		}
	}
	
    [Serializable]
    public struct LinkageFxEntity : IDatabaseEntity{
		[Header("Info")]
		public string HeroAlias;
		public string ActionAlias;
		[Tooltip("This is IDs of the talent in the server database. Needs at least one Id value in this list!")]
		public int[] ServerIds;
		public bool IsUniversal;
		
		[Header("Self Effects")]
		public int SelfAnimationsId;
		public VFXLink[] SelfFxIds;
		public VFXProjectile Projectile;

		[Header("Target Effects")]
		public float TargetDelay;
		public int TargetAnimationsId;
		public VFXLink[] TargetFxIds;
		public int SoundFxId;

        public bool HasId(int id){
            // A null ServerIds array matches no id instead of throwing.
            if (ServerIds == null) return false;

            return ServerIds.Any(x => x == id);
        }

    	public bool HasProjectile{
    		get{
                VFXProjectile value = default(VFXProjectile);
                // A projectile counts as set when it differs by Equals from the default
                // VFXProjectile value.
                return !value.Equals(Projectile);
    		}
    	}

        public static explicit operator string(LinkageFxEntity value){
            return string.Format("SelfAnimations = {0}\n" +
                "SelfFxs = {1}\n" +
                "TargetAnimations = {2}\n" +
                "TargetFxs = {3}\n" +
                "SoundFx = {4}",
                value.SelfAnimationsId, ConvertToString(value.SelfFxIds), value.TargetAnimationsId, 
                ConvertToString(value.TargetFxIds), value.SoundFxId);
        }
        
    	/// <summary>
    	/// Both fx arrays must be non-null for the string cast; each link is followed by ", ", so
    	/// two links give "5 to hand, 7 to head, " with a trailing separator.
    	/// </summary>
    	private static string ConvertToString([NotNull]VFXLink[] values){
    		return values.Aggregate(string.Empty, (current, value) => current + value + ", " );
    	}
    }
}
