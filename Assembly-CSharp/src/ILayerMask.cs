/// <summary>
/// Maps a layer name to its integer layer index.
/// </summary>
public interface ILayerMask
{
    int NameToLayer(string name);
}
