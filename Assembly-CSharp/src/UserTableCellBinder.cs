using UnityEngine;
using UnityEngine.UI;
using QuaneRel.UI.Menu.Tables;
using Random = UnityEngine.Random;

/// <summary>
/// UI binder class for user cell
/// </summary>
public class UserTableCellBinder : MonoBehaviour, IDirectBinder, System.IDisposable
{
    public GameObject main;

    /// <summary>
    /// Line around cell picture (yellow, for the local player)
    /// </summary>
    public Image spline;

    /// <summary>
    /// Special cell highlighting, used for ranking dependable on score
    /// </summary>
    public Image highlighted;
    public Image myBG;

    public Text place;

    public GameObject userBlock;
    public CanvasGroup userCanvasGroup;

    public Image online;
    public Image offline;

    /// <summary>
    /// Player's FB avatar
    /// </summary>
    public RawImage fbAvatar;
    public Image dummyAvatar;

    /// <summary>
    /// Player's level
    /// </summary>
    public Text userLevel;

    /// <summary>
    /// Player's level progress
    /// </summary>
    public Image userLevelSlider;
    public Image userLevelBG;

    public Text userNameCentered;
    public Text userNameLifted;

    /// <summary>
    /// Player's signature
    /// </summary>
    public Text userSignature;

    /// <summary>
    /// Current character class icon
    /// </summary>
    public Image classIcon;

    /// <summary>
    /// Current character level
    /// </summary>
    public Text classLevel;

    /// <summary>
    /// Current character's level progress
    /// </summary>
    public Image classLevelSlider;

    /// <summary>
    /// Regional flag of the user
    /// </summary>
    public Image flag;

    /// <summary>
    /// Clan member status
    /// </summary>
    public Text userStatus;

    public Text userXP;

    public Image selected;

    private UserCellContext c;

    

    public void SetContext(EZData.Context ctx)
    {
        UnsubscribeContext();
        c = ctx as UserCellContext;
        SubscribeContext();
        ApplyContext();

       

    }

    private void ApplyContext()
    {
        // A cell with an empty name is hidden entirely; SetData puts "?????" in place of a missing
        // name, so this only affects contexts that never got data.
        main.SetActive(!string.IsNullOrEmpty(c.Name));
        // Highlighting wins over the local styling: the outline and the local background show only
        // on the local player's row when it is not highlighted.
        spline.enabled = !c.HighLighted && c.IsLocal;
        highlighted.enabled = c.HighLighted;
        myBG.enabled = !c.HighLighted && c.IsLocal;
        place.enabled = !c.Number.Equals("0");
        place.text = c.Number;
        userCanvasGroup.alpha = c.Opacity;

        online.enabled = c.Online;
        offline.enabled = !c.Online;

        SetAvatar();

        // Level 0, including a failed read, hides the bar, its background and the number together.
        userLevelSlider.enabled = userLevelBG.enabled = userLevel.enabled = c.Level > 0;
        userLevel.text = c.Level.ToString();
        userLevelSlider.fillAmount = c.UserXP;

        userSignature.enabled = !string.IsNullOrEmpty(c.Signature);
        userSignature.text = c.Signature;

        // The name moves up only when a signature is there to sit below it.
        userNameCentered.enabled = !userSignature.enabled;
        userNameLifted.enabled = userSignature.enabled;
        userNameLifted.text = userNameCentered.text = c.Name;

        classIcon.enabled = c.ClassVisible;
        // The sprite name is "avatar_" plus the lower-cased class name; an empty ClassIcon gives
        // just "avatar_".
        classIcon.sprite = SpriteSheetRepository.Instance.GetSpriteByName("avatar_" + c.ClassIcon, "avatars");

        classLevelSlider.enabled = classLevel.enabled = c.ClassVisible && c.ClassLevel > 0;
        classLevel.text = c.ClassLevel.ToString();
        classLevelSlider.fillAmount = c.ClassXP;
        flag.sprite = SpriteSheetRepository.Instance.GetSpriteByName(c.Flag, "flags");
        // An empty flag, or one containing "xx", finds no sprite, so the flag is hidden.
        flag.enabled = flag.sprite != null;

        SetMemberStatus();
        userXP.text = c.XpProperty.GetValue() + " XP";
        
        SetSelected();
    }

    private void SetMemberStatus()
    {
        // The clan status is hidden from under-age players.
        userStatus.enabled = c.Adult;
        userStatus.text = c.MemberStatus;
    }

    private void SetAvatar()
    {
        fbAvatar.texture = c.FBIcon;
        // Shows the photo only when both the flag and the texture are set, since the two
        // properties change one at a time through separate events.
        fbAvatar.enabled = c.HasFbIcon && c.FBIcon != null;
        dummyAvatar.enabled = !fbAvatar.enabled;
    }

    private void SetSelected()
    {
        selected.enabled = c.Selected;
    }

    /// <summary>
    /// Only the fields that can change after SetData (avatar, clan status, selection) get live
    /// updates; all others are redrawn only by SetContext.
    /// </summary>
    private void SubscribeContext()
    {
        if (c != null)
        {
            c.HasFbIconProperty.OnChange += SetAvatar;
            c.FBIconProperty.OnChange += SetAvatar;
            c.MemberStatusProperty.OnChange += SetMemberStatus;
            c.SelectedProperty.OnChange += SetSelected;
        }
    }

    /// <summary>
    /// Must run before c is replaced, or the old context keeps calling into this binder.
    /// </summary>
    private void UnsubscribeContext()
    {
        if (c != null)
        {
            c.HasFbIconProperty.OnChange -= SetAvatar;
            c.FBIconProperty.OnChange -= SetAvatar;
            c.MemberStatusProperty.OnChange -= SetMemberStatus;
            c.SelectedProperty.OnChange -= SetSelected;
        }
    }

    public void Click()
    {
        c.ShowPopup();
    }



    /// <summary>
    /// Unsubscribing on both Dispose and destroy is harmless because removing a handler that is not
    /// there does nothing.
    /// </summary>
    public void Dispose()
    {
        UnsubscribeContext();
    }

    public void OnDestroy()
    {
        UnsubscribeContext();
    }



}
