/// <summary>
/// Two-level sound priority, where High has the smaller value, 0.
/// </summary>
public enum SoundPriority
{
    High = 0,
    Low = 1
}
