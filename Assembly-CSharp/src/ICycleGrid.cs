/*
 * Grid contract for repositioning, recalculating height for an item count, and first/last flags.
 */
using EZData;

public interface ICycleGrid
{
    void Reposition();
    int maxCount { get; set; }
    void RecalculateHeight(int count);

    bool IsFirst { get; set; }
    bool IsLast { get; set; }
}
