/// <summary>
/// Holds an achievement's id, progress value and replaced flag, all settable after construction.
/// </summary>
public class Achievement {
    public Achievement(string id, float progress, bool replaced) {
        Id = id;
        Progress = progress;
        Replaced = replaced;
    }
    
    public string Id { get; set; }
    public float Progress { get; set; }
    public bool Replaced { get; set; }
}
