/// <summary>
/// Serializable AudioRepository subtype that adds no members of its own.
/// </summary>
[System.Serializable]
public class ArmoryAudioRepository : AudioRepository
{
	public ArmoryAudioRepository ()
	{
	}
}
