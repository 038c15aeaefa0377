/*
 * Positions the menu header and footer: Init sets the splash position, and the Show methods snap
 * the header or footer to its shown position. Offsets come from properties that switch on
 * Screen.width, with a default for any width not listed. The constructor fetches the windows
 * handler from the menu's Ninject kernel, and OnAllLevelsLoaded uses it to turn on camera orbiting
 * once loading ends.
 */
using System;
using QuaneRel;
using QuaneRel.Shared;
using QuaneRel.Socials;
using QuaneRel.Utils;
using Ninject;
using Ninject.Parameters;
using Ninject.Syntax;
using SimpleLogger;
using UnityEngine;
using UnityClient;
using UnityClient.Common;
using Screen = UnityEngine.Screen;

public class FooterHeaderMover : IUpdatable, IDisposable
{

    private HeaderContext _headerContext;
    UISlider progressBar;
    private readonly INetworkManager _networkManager;

    public FooterHeaderMover(HeaderContext headerContext, INetworkManager networkManager)
    {
        _headerContext = headerContext;
        this._networkManager = networkManager;
        // The cast to the concrete type throws if the kernel binds IWindowsHandlerContext to
        // another implementation.
        whandler = (WindowsHandlerContext)MenuViewModel.Instance.Kernel.Get<IWindowsHandlerContext>();
    }

    public WindowsHandlerContext whandler
    {
        get; set;
    }

    [Inject]
    public UserNamePurchaserPopup UserNamePurchaserPopup { get; set; }

    public void Init()
    {
        _headerContext.SplashesPos = 0.89f;
    }

    /// <summary>
    /// Notifies the level listener, then allows the header and footer to move and enables the orbit
    /// camera.
    /// </summary>
    private void OnAllLevelsLoaded()
    {
        LevelLoaderListener.Instance.NotifyLoadLevel();
        _readyToMoveHeaderAndFooter = true;
        whandler.OrbitCamera = true;
    }

    static public bool Enabled { get; set; }

    public void Update()
    {
    }

    /// <summary>
    /// Static, so the value is shared by all instances.
    /// </summary>
    public static bool MoveHeaderSlowly { get; set; }

    public static bool MoveFooterSlowly { get; set; }

    private bool _readyToMoveHeaderAndFooter = false;

    private float SplashesSpeed = 3;
    /// <summary>
    /// Integer division evaluated at construction: a height of 1080 gives 216, and so does 1081.
    /// </summary>
    private float ShowFooterAndHeaderSpeed = Screen.height / 5;

    public void ShowHeaderImmediately()
    {
        // Only the y component is set; HeaderMax is 0 for every width, so the header always goes
        // to y = 0.
        _headerContext.HeaderPos = Vector3.up * HeaderMax;
    }
    public void ShowFooterImmediately()
    {
        _headerContext.FooterPos = Vector3.up * FooterMax;
    }

    private float HeaderMax
    {
        get
        {
            switch (Screen.width)
            {
                case 960:
                    return 0;
                case 1136:
                    return 0;
                case 1334:
                    return 0;
                case 1920: // android
                    return 0;
                case 1024: // ipad
                    return 0;
                case 2048: // new ipad 3
                    return 0;
                default:
                    return 0;
            }
        }
    }
    /// <summary>
    /// -97 for widths 960, 1136, 1334 and 1920; -98 for 1024, 2048 and any other width.
    /// </summary>
    private float HeaderMin
    {
        get
        {
            switch (Screen.width)
            {
                case 960:
                    return -97;
                case 1136:
                    return -97;
                case 1334:
                    return -97;
                case 1920: // android
                    return -97;
                case 1024: // ipad
                    return -98;
                case 2048: // new ipad 3
                    return -98;
                default:
                    return -98;
            }
        }
    }

    /// <summary>
    /// 153 at width 960, 158 at 1136, and 166 for 1024, 2048 and any other width, for example 750.
    /// </summary>
    private float FooterMax
    {
        get
        {
            switch (Screen.width)
            {
                case 960:
                    return 153;
                case 1136:
                    return 158;
                case 1024:
                    return 166;
                case 2048:
                    return 166;
                default:
                    return 166;
            }
        }
    }
    /// <summary>
    /// Constant lower bound for the footer at any screen width.
    /// </summary>
    private float FooterMin
    {
        get
        {
            return 0;
        }
    }

    public void Dispose()
    {

    }
}
