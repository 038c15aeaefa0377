/*
 * Shows the signed-in user's blocked users in a bindable table whenever the screen becomes
 * visible. Setting Visible to true runs visibleProperty_OnChange, which calls LoadBlackList. That
 * method clears the table and the message, shows the loading bar, and four frames later arms a
 * ten-second halt timer, fills the table from the friend service's BannedUsers, and then cancels
 * the timer. The _loading flag is shared by LoadBlackList, its frame callback and the halt
 * callback, so no new load starts until one of them clears it. Dispose detaches the visibility
 * handler and the halt timer.
 */
using System;
using DG.Tweening;
using EZData;
using QuaneRel.UI.Menu;
using QuaneRel.UI.Menu.Tables;
using Ninject;
using UniRx;
using UnityClient;
using UnityClient.UI;
using UnityEngine;

public class BlackListContext : Context, IDisposable
{
    private readonly INetworkManager _networkManager;
    private readonly LoadingBarContext _loadingBar;

    [Inject]
    public DialogPopup DialogPopup { get; set; }

    [Inject]
    public IWindowsHandler WindowsHandler { get; set; }

    [Inject]
    public FriendInviteManager FriendInviteManager { get; set; }

    [Inject]
    public WindowEventManager WindowEventManager { get; set; }

    [Inject]
    public LineListTableContext TableContext { get { return TableContextEzVariableContext.Value; } set { TableContextEzVariableContext.Value = value; } }

    [Inject]
    public ActionsPopup ActionsPopup { get; set; }

    /// <summary>
    /// Blocks overlapping loads. LoadBlackList sets it, and it is cleared either after the table is
    /// filled or by the halt timer.
    /// </summary>
    private bool _loading;

    public readonly VariableContext<LineListTableContext> TableContextEzVariableContext = new VariableContext<LineListTableContext>(null);
    public BlackListContext(INetworkManager networkManager, LoadingBarContext loadingBar)
    {
        this._networkManager = networkManager;
        this._loadingBar = loadingBar;
        // Stays subscribed for the life of the context, and Dispose removes this same handler.
        this.VisibleProperty.OnChange += this.visibleProperty_OnChange;
    }

    public void Back()
    {
        this.WindowsHandler.OpenPreviousWindow();
    }

    private void visibleProperty_OnChange()
    {
        // Only the change to visible starts a load, so hiding the screen leaves the current rows
        // in place.
        if (Visible)
        {
            this.LoadBlackList();
        }
    }

    public void LoadBlackList()
    {
        if (_loading)
        {
            return;
        }
        SimpleLogger.Logger.Log("Load list of blocked users");
        this.NoResultMessage = string.Empty;
        this.TableContext.Clear();

        _loading = true;
        this._loadingBar.SetLoading(true);

        // Filling waits four frames, and the loading bar is hidden fifteen frames after the table
        // is filled.
        Observable.TimerFrame(4).Subscribe(_ =>
        {
            this.ScheduleHalt();
            this.FillTable();
            Observable.TimerFrame(15).Subscribe(__ =>
            {
                this._loadingBar.SetLoading(false);
            });

            // The halt timer is armed before FillTable and cancelled here once FillTable returns.
            // If the timer fires before this point, it sets the error text and clears the loading
            // state instead.
            this._haltDisposable.Dispose();
            this._loading = false;
        });
    }

    private void FillTable()
    {
        var table = new System.Collections.Generic.List<LineListItemContext>();
        var lineIndex = 0;

        foreach (var member in this._networkManager.Client.MasterService.FriendService.BannedUsers)
        {
            // If we're the current user, skip
            if (member.Id == this._networkManager.Client.User.DbEntity.Id)
            {
                continue;
            }

            // Positions start at 1 and count only the listed users. For BannedUsers A, the current
            // user, B, A gets 1 and B gets 2.
            var cellData = new UserCellData(member, UserCellData.MemberStatus.Stranger, ++lineIndex);

            var userCell = new UserCellContext(this.ActionsPopup, this.WindowEventManager, null);
            userCell.SetData(cellData);
            userCell.UseMetalPlaces = false;

            table.Add(userCell);
        }

        this.TableContext.FillTable(table.ToArray());

        // The empty-list text appears only when no row was added, which includes the case where
        // the only banned entry was the current user.
        this.NoResultMessage = table.Count > 0 ? string.Empty : @"The black list is empty.
It's good to have only friends.";

        table.Clear();
    }

    private void OnUnblockPressed(UserCellContext cell)
    {
        this.FriendInviteManager.Unblock(cell.Data.rawData, true, (res) =>
        {
            if (res)
            {
                this.LoadBlackList();
            }
        });
    }

    private IDisposable _haltDisposable = Disposable.Empty;

    private void ScheduleHalt()
    {
        // Disposing the old timer first keeps at most one halt timer pending.
        this._haltDisposable.Dispose();
        this._haltDisposable = Observable.Timer(TimeSpan.FromSeconds(10)).Subscribe(_ =>
        {
            SimpleLogger.Logger.Log<BattleInviteScreen>("Halt black list retrieve: too long response");
            this.NoResultMessage = @"Sorry, a loading error occurred.
Please try to reopen this list again later.";
            this._loadingBar.SetLoading(false);
            this._loading = false;
        });
    }

    public void Dispose()
    {
        VisibleProperty.OnChange -= this.visibleProperty_OnChange;
        this._haltDisposable.Dispose();
    }

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty
    {
        get
        {
            return this._privateVisibleProperty;
        }
    }

    public bool Visible
    {
        get
        {
            return this.VisibleProperty.GetValue();
        }
        set
        {
            this.VisibleProperty.SetValue(value);
        }
    }

    private readonly Property<string> _privateNoResultMessageProperty = new Property<string>();
    public Property<string> NoResultMessageProperty
    {
        get
        {
            return this._privateNoResultMessageProperty;
        }
    }

    public string NoResultMessage
    {
        get
        {
            return this.NoResultMessageProperty.GetValue();
        }
        set
        {
            this.NoResultMessageProperty.SetValue(value);
        }
    }
}
