/*
 * Marked Obsolete with error set to true, so any code that references this type fails to compile.
 * It is a queueable confirmation popup for removing an order member.
 */
using QuaneRel.Context.Menu.Orden.Members;
using System;
using UnityClient;

[Obsolete("This class is obsolete. Use DialogPopup instead.", true)]
public class RemoveMemberFromOrdenPopup : EZData.Context, Assets.Scripts.Contexts.MenuContext.Popup.IQueablePopup, IVisible
{
    private readonly INetworkManager _networkManager;
    private MemberContext _memberContext;
    private readonly EZData.Property<string> _privateNicknameProperty = new EZData.Property<string>();
    /// <summary>
    /// Changed only through Visible; Cancel writes it directly, while PopupQueue sets it when the
    /// popup is queued or removed.
    /// </summary>
    private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();

    /// <summary>
    /// Registers with the ShadowPopup at construction.
    /// </summary>
    public RemoveMemberFromOrdenPopup(INetworkManager networkManager, ShadowPopup shadowPopup)
    {
        _networkManager = networkManager;
        shadowPopup.Register(this);
    }

    public EZData.Property<string> NicknameProperty { get { return _privateNicknameProperty; } }
    public string Nickname { get { return NicknameProperty.GetValue(); } set { NicknameProperty.SetValue(value, false); } }

    public EZData.Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
    public bool Visible { get { return VisibleProperty.GetValue(); } set { VisibleProperty.SetValue(value, false); } }

    /// <summary>
    /// Stores the member context for the popup; only the reference is kept.
    /// </summary>
    public void SetMemberContext(MemberContext memberContext)
    {
        _memberContext = memberContext;
    }

    public void Ok()
    {
    }

    /// <summary>
    /// Hides the popup directly without removing it from PopupQueue, unlike ClosePopup.
    /// </summary>
    public void Cancel()
    {
        Visible = false;
    }

    [Ninject.Inject]
    public Assets.Scripts.Contexts.MenuContext.Popup.PopupQueue PopupQueue { get; set; }

    /// <summary>
    /// Queued without repeats; the queue makes it visible when it reaches the front.
    /// </summary>
    public void ShowPopup()
    {
        PopupQueue.AddToQueue(this);
    }

    /// <summary>
    /// Removal makes the queue hide this popup and show the next one, if any.
    /// </summary>
    public void ClosePopup()
    {
        PopupQueue.RemoveFromQueue(this);
    }
}
