/*
 * Loads footstep clips once at initialization and hands out a random one for a given surface,
 * weight and move. Initialize walks every combination of the enum values 0 to 2 with clip numbers
 * 1 to 3. It builds a Resources path for each combination and stores each clip that exists under a
 * fresh ClipInfo key. GetRandomClipByParameters then scans all stored entries for matching fields
 * and picks one of the matches at random.
 */
namespace UnityClient.AudioSystem
{
	using System.Collections.Generic;
	using System.Linq;
	using Ninject;
	using UnityClient.AudioSystem.Surface;
	using UnityEngine;
	using UnityClient.Heroes.Models;

	public class MoveAudioClipPool : IInitializable
	{
		/// <summary>
		/// ClipInfo overrides neither Equals(object) nor GetHashCode, so keys compare by reference.
		/// Numbered variants of one combination therefore sit side by side without Add throwing,
		/// and lookups must scan the entries instead of indexing by key.
		/// </summary>
		private readonly Dictionary<ClipInfo, AudioClip> _clipDict = new Dictionary<ClipInfo, AudioClip>();

		#region reusable
		private AudioClip[] _tempClips;
		private int _tempIndex;
		#endregion

        #region public methods

        public void Initialize()
        {
            LoadAllClips();
        }

	    private void LoadAllClips()
	    {
	        // Enum values come from casting the loop indexes 0 to 2, so only members with those
	        // values are loaded. Up to 81 combinations are visited, and Idle ones are skipped.
	        for (int clipNumber = 1; clipNumber <= 3; clipNumber++)
	        {
	            for (int i = 0; i <= 2; i++)
	            {
	                for (int n = 0; n <= 2; n++)
	                {
	                    for (int j = 0; j <= 2; j++)
	                    {
                            MoveType moveType = (MoveType) j;
                            if (moveType == MoveType.Idle)
                                continue;

                            SurfaceType surfaceType = (SurfaceType) i;
	                        WeightType weightType = (WeightType) n;
                            SimpleLogger.Logger.Log("surface = " + surfaceType + ", weight = " + weightType +
                                                    ", move = " + moveType);

	                        // The clip number follows the trailing underscore. For example, Wood,
	                        // a weight W and Run with number 3 give "Gameplay/wood_w_run_3".
	                        string path = GetPathByParameters(surfaceType, weightType, moveType) + clipNumber;

                            AudioClip ac = Resources.Load(path, typeof(AudioClip)) as AudioClip;

	                        if (ac != null)
	                        {
	                            ClipInfo clipInfo = new ClipInfo(surfaceType, weightType, moveType);

                                SimpleLogger.Logger.Log("add clip " + ac.name + ", surface = " + surfaceType + ", weight = " + weightType +
                                                    ", move = " + moveType);
                                _clipDict.Add(clipInfo, ac);
	                        }
	                        else
                            {
                                // A missing file is logged and skipped, so a combination can end
                                // up with fewer than three clips or none at all.
                                SimpleLogger.Logger.Log(SimpleLogger.Logger.Level.Error, "clip = null");
                            }
	                    }
	                }
	            }
	        }
	    }

	    private string GetPathByParameters(SurfaceType surfaceType, WeightType weightType, MoveType moveType)
	    {
	        return "Gameplay/" + surfaceType.ToString().ToLower() + "_" + weightType.ToString().ToLower() + "_" + moveType.ToString().ToLower() + "_";
	    }

        public AudioClip GetRandomClipByParameters(SurfaceType surfaceType, WeightType weightType, MoveType moveType)
        {
            if (moveType == MoveType.Idle)
                return null;

            // Builds a new array on each call. A combination with no loaded clips returns null.
            // Integer Random.Range excludes its upper bound, so with two matches the index is 0 or
            // 1.
            _tempClips = _clipDict.Where(c => c.Key.SurfaceType == surfaceType && c.Key.WeightType == weightType && c.Key.MoveType == moveType).Select(c => c.Value).ToArray();
            if (_tempClips.Length == 0)
                return null;
            _tempIndex = Random.Range(0, _tempClips.Length);
            return _tempClips[_tempIndex];
        }
        #endregion
    }

    public class ClipInfo
    {
        private readonly SurfaceType _surfaceType;
        private readonly WeightType _weightType;
        private readonly MoveType _moveType;

        public ClipInfo(SurfaceType surfaceType, WeightType weightType, MoveType moveType)
        {
            _surfaceType = surfaceType;
            _weightType = weightType;
            _moveType = moveType;
        }

        public SurfaceType SurfaceType
        {
            get { return _surfaceType; }
        }

        public WeightType WeightType
        {
            get { return _weightType; }
        }

        public MoveType MoveType
        {
            get { return _moveType; }
        }

        /// <summary>
        /// Compares field by field. It is an overload, not an override, so the dictionary does not
        /// use it.
        /// </summary>
        public bool Equals(ClipInfo clipInfo)
        {
            return clipInfo.SurfaceType == SurfaceType && clipInfo.WeightType == WeightType &&
                   clipInfo.MoveType == MoveType;
        }
    }
}
