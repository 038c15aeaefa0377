
/// <summary>
/// Shows and hides a right-side popup by setting its animation property to the given clip name, and
/// does nothing when that property or the clip is null. A positive Delay sets the previous-window
/// reopen delay to Delay minus 100.
/// </summary>
public class AnimationPopupJumper : PopupJumper
{

    public AnimationPopupJumper()
        : base(JumpSide.RIGHT)
    {
    }

    public override void DoMove(string clip = "")
    {
        if (AnimationProperty == null || clip == null)
            return;

        AnimationProperty.SetValue(clip, false);
        if (Delay > 0)
        {
            WindowsHandlerContext.OPEN_PREVIOUS_WINDOW_DELAYINMILLISEC = Delay - 100;
        }
    }

    public override void DoHide(bool simpleHide = false, string clip = "")
    {
        if (AnimationProperty == null || clip == null)
            return;

        AnimationProperty.SetValue(clip, false);
        

        if (!simpleHide)
        {
            // After Delay, hides the popup and sets that reopen delay back to zero.
            MenuViewModel.Instance.Schedule(() =>
            {
                if (VisibleProperty != null)
                    VisibleProperty.SetValue(false, false);
                WindowsHandlerContext.OPEN_PREVIOUS_WINDOW_DELAYINMILLISEC = 0;
            }, Delay);
        }
    }

    public void Update()
    {
    }
}
