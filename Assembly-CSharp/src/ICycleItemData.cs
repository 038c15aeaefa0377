/// <summary>
/// Data shown by a CycleItemContext of a recycling list.
/// </summary>
public interface ICycleItemData
{
}
