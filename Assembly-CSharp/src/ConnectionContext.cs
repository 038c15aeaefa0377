/*
 * Binding context for the connection screen. It exposes the ban and dialog popups, the splash, the
 * Facebook login popup and the underage prompt as EZData variable contexts, plus an input-blocker
 * flag. Ninject fills each [Inject] property through its setter, and the setter writes into the
 * matching VariableContext, so views bound to that context see the injected object.
 */
using EZData;
using QuaneRel.Client.Serialization;
using QuaneRel.Socials;
using Ninject;

public class ConnectionContext : Context
{
    /// <summary>
    /// Each readonly VariableContext is created once, and views bind to it. The injected property
    /// only swaps the value it holds.
    /// </summary>
    public readonly VariableContext<BanPopup> BanPopupEzVariableContext = new VariableContext<BanPopup>();
    [Inject] public BanPopup BanPopup { get { return BanPopupEzVariableContext.Value; } set { BanPopupEzVariableContext.Value = value; } }

    public readonly VariableContext<DialogPopup> DialogPopupEzVariableContext = new VariableContext<DialogPopup>();
    [Inject] public DialogPopup DialogPopup { get { return DialogPopupEzVariableContext.Value; } set { DialogPopupEzVariableContext.Value = value; } }

    public readonly VariableContext<ConnectionSplashContext> ConnectionSplashEzVariableContext = new VariableContext<ConnectionSplashContext>();
    [Inject] public ConnectionSplashContext ConnectionSplash { get { return ConnectionSplashEzVariableContext.Value; } set { ConnectionSplashEzVariableContext.Value = value; } }

    private readonly Property<bool> _privateInputBlockerProperty = new Property<bool>();
    /// <summary>
    /// The same Property instance is returned every time, so bindings made before InputBlocker
    /// changes stay valid.
    /// </summary>
    public Property<bool> InputBlockerProperty { get { return _privateInputBlockerProperty; } }

    public bool InputBlocker
    {
        get { return InputBlockerProperty.GetValue(); }
        set { InputBlockerProperty.SetValue(value); }
    }

    public readonly VariableContext<FBLoginPopup> FBLoginPopupEzVariableContext = new VariableContext<FBLoginPopup>();
    [Inject] public FBLoginPopup FBLoginPopup { get { return FBLoginPopupEzVariableContext.Value; } set { FBLoginPopupEzVariableContext.Value = value; } }

    public readonly VariableContext<UnderageContext> UnderageEzVariableContext = new VariableContext<UnderageContext>();
    [Inject] public UnderageContext Underage { get { return UnderageEzVariableContext.Value; } set { UnderageEzVariableContext.Value = value; } }
}
