/*
 * Counts level-load notifications on a lazily created shared instance and raises AllLevelsLoaded
 * when the count reaches the expected total. Reset zeroes the count, and Destroy drops the
 * instance so the next Instance access builds a fresh one.
 */
using System;

public class LevelLoaderListener
{
    public event Action AllLevelsLoaded;

    private static LevelLoaderListener _instance;

    private const int LEVEL_COUNT = 1;
    private int _loadedLevelCount;

    public static LevelLoaderListener Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LevelLoaderListener();
            }
            return _instance;
        }
    }

    public void NotifyLoadLevel()
    {
        this._loadedLevelCount++;
        SimpleLogger.Logger.Log("Level loaded, count = " + _loadedLevelCount, false);
        // Equality rather than greater-or-equal means the event fires only on the first call
        // (count 1). Later calls pass 1 and never fire again until Reset. If nobody is subscribed
        // at that moment, the event is missed.
        if (_loadedLevelCount == LEVEL_COUNT && AllLevelsLoaded != null)
        {
            AllLevelsLoaded();
        }
    }

    public void Reset()
    {
        this._loadedLevelCount = 0;
    }

    public void Destroy()
    {
        _instance = null;
    }
}
