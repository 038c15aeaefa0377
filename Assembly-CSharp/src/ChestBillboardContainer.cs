    /*
     * Switches a chest billboard between four mutually exclusive panels and writes its countdown
     * and price texts. Each state method turns on at most one of Locked, Unlocking, Unlocked and
     * Announce and turns the others off, and SetInvisible turns all four off. The two time setters
     * change only text and leave the active panel as it is, so callers set the state and the time
     * separately.
     */
    using System;
    using QuaneRel.Utils;
    using UnityEngine;
    using UnityEngine.UI;

public class ChestBillboardContainer : MonoBehaviour
{
    [SerializeField]
    private RectTransform Locked;
    [SerializeField]
    private RectTransform Unlocking;
    [SerializeField]
    private RectTransform Unlocked;
    [SerializeField]
    private RectTransform Announce;
    [SerializeField]
    private Text TimeToUnlock;
    [SerializeField]
    private Text UnlockPrice;
    [SerializeField]
    private RectTransform DailyTimerRect;
    [SerializeField]
    private Text TimeTillChest;

    public ChestBillboardContainer()
    {
    }

    public void SetInvisible()
    {
        Locked.gameObject.SetActive(false);
        Unlocking.gameObject.SetActive(false);
        Unlocked.gameObject.SetActive(false);
        Announce.gameObject.SetActive(false);
    }

    public void SetLocked()
    {
        Locked.gameObject.SetActive(true);
        Unlocking.gameObject.SetActive(false);
        Unlocked.gameObject.SetActive(false);
        Announce.gameObject.SetActive(false);
    }

    public void SetUnlocked()
    {
        Locked.gameObject.SetActive(false);
        Unlocking.gameObject.SetActive(false);
        Unlocked.gameObject.SetActive(true);
        Announce.gameObject.SetActive(false);
    }

    public void SetUnlocking(int unlockPrice)
    {
        Locked.gameObject.SetActive(false);
        Unlocking.gameObject.SetActive(true);
        Unlocked.gameObject.SetActive(false);
        Announce.gameObject.SetActive(false);
        // The price is written only when the unlocking state is entered.
        UnlockPrice.text = unlockPrice.ToString();
    }

    public void SetTimeTillUnlock(TimeSpan time)
    {
        TimeToUnlock.text = TimerUtils.CovertTimeSpanToString(time, false, false, true);
    }

    public void SetAnnouncing()
    {
        Locked.gameObject.SetActive(false);
        Unlocking.gameObject.SetActive(false);
        Unlocked.gameObject.SetActive(false);
        Announce.gameObject.SetActive(true);
    }

    public void SetTimeTillNextChest(TimeSpan time)
    {
        TimeTillChest.text = TimerUtils.CovertTimeSpanToString(time, false, false, true);
    }

    public void SetAlignment(TextAnchor alignment)
    {
        // Unity's TextAnchor runs left, center, right within each row, so the value % 3 gives the
        // column, and multiplying by 0.5 gives 0, 0.5 or 1. For MiddleRight (5), the anchor and
        // pivot x become 1, which is the right edge.
        DailyTimerRect.anchorMin = new Vector2(((int)alignment % 3)*0.5f, DailyTimerRect.anchorMin.y);
        DailyTimerRect.anchorMax = new Vector2(((int)alignment % 3)*0.5f, DailyTimerRect.anchorMax.y);
        DailyTimerRect.pivot = new Vector2(((int)alignment % 3)*0.5f, DailyTimerRect.pivot.y);
        // Setting x to zero puts the timer exactly on the chosen anchor, and the y values are
        // kept.
        DailyTimerRect.anchoredPosition = new Vector2(0, DailyTimerRect.anchoredPosition.y);
    }
}
