/*
 * Shows the player's Facebook friends in a cyclic grid and sends game invites to the ones
 * selected. Making the popup visible starts Load when the player is logged in, or starts a login
 * otherwise; Initialize subscribes to login results so a successful login loads the list if the
 * popup is still visible. Load clears the old data and bumps a version counter so replies from
 * older requests are dropped. TestMode then picks what happens: invitable plus current-game
 * friends, all friends, or a direct invite dialog. Results fill a dictionary keyed by a long id,
 * and UpdateCells rebuilds one view per friend. Selected ids feed SendInvites, the swap handlers
 * recycle views at the grid's two ends, and Dispose detaches the event handlers.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Contexts.MenuContext.Popup;
using Facebook.Unity;
using QuaneRel.Socials;
using Ninject;
using SimpleLogger;
using UnityClient;
using UnityEngine;
using Logger = SimpleLogger.Logger;

/// <summary>
/// Used to get FB inviteable friends, fill cycle view and invite selected to play.
/// </summary>
public class FacebookFriends : CycleCollectionContext<FacebookFriendContext, FacebookFriendData>, IQueablePopup, IInitializable, IDisposable, IVisible
{
	/// <summary>
	/// This cache is filled the first time friendsGrid is read.
	/// </summary>
	private UIExtendedCycleGrid _cachedFriendsGrid;
    private readonly INetworkManager _networkManager;
    private readonly FacebookService _facebookService;

    private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();
    /// <summary>
    /// The key is the id string's hash code in modes 1 and 2 but the parsed number for current-game
    /// friends. Dictionary.Add throws if the same key arrives twice within one load.
    /// </summary>
    private readonly Dictionary<long, FacebookFriendData> _data = new Dictionary<long, FacebookFriendData>();
    private readonly List<long> _selectedFriends = new List<long>();
    /// <summary>
    /// Every Load increments this counter. Callbacks compare it with the copy they captured and
    /// quit when a newer Load has started.
    /// </summary>
    private int _loadVersion;

    /// <summary>
    /// Registration with the shadow popup and the visibility handler happen at construction.
    /// Dispose removes the visibility handler.
    /// </summary>
    public FacebookFriends(INetworkManager networkManager, FacebookService facebookService, ShadowPopup shadowPopup)
    {
        _networkManager = networkManager;
        _facebookService = facebookService;
        shadowPopup.Register(this);
        VisibleProperty.OnChange += VisibleProperty_OnChange;
    }

    public EZData.Property<bool> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }

    /// <summary>
    /// The grid is looked up by GameObject name on first use; later reads return the cached
    /// component.
    /// </summary>
    private UIExtendedCycleGrid friendsGrid
    {
        get {
            return _cachedFriendsGrid ?? (_cachedFriendsGrid = GameObject.Find ("FriendsGrid").GetComponent<UIExtendedCycleGrid> ());
        }
    }

    [Inject]
    public LoadingBarContext LoadingBar { get; set; }

    /// <summary>
    /// Only the change to visible acts. Hiding the popup leaves the loaded data in place.
    /// </summary>
    private void VisibleProperty_OnChange()
    {
        if (Visible)
        {
            if (_facebookService.IsLoggedIn)
            {
                Load();
            }   
            else
            {
                // No load happens here; OnFBLogin starts it once the login reports success.
                _facebookService.Login(true);
            }
        }
    }
        

    /// <summary>
    /// Until Initialize runs, login results are not observed, and a login started from
    /// VisibleProperty_OnChange would not lead to a load.
    /// </summary>
    public void Initialize()
    {
        _facebookService.OnLoginFinished += OnFBLogin;
    }

    /// <summary>
    /// A failed login, or a popup hidden while the login was running, skips the load.
    /// </summary>
    void OnFBLogin(bool res)
    {
        if (res && Visible)
        {
            Load();
        }
    }

    /// <summary>
    /// The selection list is left untouched; ClosePopup clears it separately.
    /// </summary>
    private void Clear()
    {       
        _data.Clear();  
        Items.Clear();  
    }

    /// <summary>
    /// Load only acts on values 1, 2 and 3. Any other value, including the default 0, fetches
    /// nothing.
    /// </summary>
    public int TestMode { private get; set; }

    private void Load()
    {
        Logger.Log("Load invitable friends...");

        _data.Clear();
        Items.Clear();
        _selectedFriends.Clear();
        // The callbacks below capture this local copy rather than the field. If a second Load
        // makes the field 2, replies to the first Load, which hold 1, return early.
        var loadVersion = ++_loadVersion;

        // Each branch turns the bar off in its last step: mode 1 after the second reply, mode 2
        // after its single reply, mode 3 right away.
        LoadingBar.SetLoading (true);

        if (_facebookService.IsLoggedIn)
        {
            // In mode 1 the current-game request is sent only from inside the invitable-friends
            // callback, so both lists are in _data before the cells are built.
            if (TestMode == 1) { 
                Util.GetInvitableFacebookFriends (
                    delegate(IGraphResult result) {
                        if (loadVersion != _loadVersion) return;
                        Logger.Log ("Got invitable friends: " + result.RawResult);

                        var friends = Util.DeserializeJSONFriends (result.RawResult);

                        foreach (Dictionary<string, object> friend in friends) {
                            var id = (string)friend ["id"];
                            // The int hash code is widened to long for the key. FacebookIdToken
                            // keeps the original string, and that string is what invites are sent
                            // to.
                            var longId = id.GetHashCode ();

                            _data.Add (longId, 
                    new FacebookFriendData () {
                                FacebookId = longId,
                                FacebookIdToken = id,
                                Name = (string)friend ["first_name"] + " " + (string)friend ["last_name"],
                                PhotoUrl = Util.DeserializePictureURLFromObject (friend ["picture"]),
                                IsSelected = false
                            }
                            );
                        }
                    
                        Util.GetCurrentGameFacebookFriends (
                    delegate(IGraphResult result2) {
                                if (loadVersion != _loadVersion) return;
                                Logger.Log ("Got current game friends: " + result2.RawResult);
                        
                                var friends2 = Util.DeserializeJSONFriends (result2.RawResult);

                                foreach (Dictionary<string, object> friend in friends2) {
                                    var id = (string)friend ["id"];
                                    // Current-game ids are parsed as numbers instead of hashed,
                                    // and Convert.ToInt64 throws on a non-numeric id.
                                    var longId = Convert.ToInt64 (id);

                                    _data.Add (longId, 
                            new FacebookFriendData () {
                                        FacebookId = longId,
                                        FacebookIdToken = id,
                                        Name = (string)friend ["first_name"] + " " + (string)friend ["last_name"],
                                        PhotoUrl = Util.DeserializePictureURLFromObject (friend ["picture"]),
                                        IsSelected = false
                                    }
                                    );
                                }
                            
                                // The grid is rebuilt once, with both lists combined.
                                UpdateCells ();

                                LoadingBar.SetLoading (false);
                            }
                        );
                    }
                );
            }

            else if(TestMode == 2){
                // Mode 2 makes a single request and uses the same hash-code keys as the invitable
                // list in mode 1.
                Util.GetAllFacebookFriends (
                    delegate(IGraphResult result) {
                        if (loadVersion != _loadVersion) return;
                        Logger.Log ("Got all facebook friends: " + result.RawResult);

                        var friends = Util.DeserializeJSONFriends (result.RawResult);

                        foreach (Dictionary<string, object> friend in friends) {
                            var id = (string)friend ["id"];
                            var longId = id.GetHashCode ();

                            _data.Add (longId, 
                    new FacebookFriendData () {
                                FacebookId = longId,
                                FacebookIdToken = id,
                                Name = (string)friend ["first_name"] + " " + (string)friend ["last_name"],
                                PhotoUrl = Util.DeserializePictureURLFromObject (friend ["picture"]),
                                IsSelected = false
                            }
                            );
                        }
                    
                        UpdateCells ();
                        LoadingBar.SetLoading (false);
                    }
                );
            }
            
            else if(TestMode == 3)
            {
                // Mode 3 fills no list. It opens the invite call with null recipients and hides
                // the bar, so the grid stays empty from the clearing above.
                _facebookService.InviteFriends(null, null, "the Heroes Rage");
                LoadingBar.SetLoading (false);
            }
        }
        else {
            Logger.Log ("Friends cancelled - FB not logged in");
        }
    }

    /// <summary>
    /// The views are recreated first, one per friend, so the fill step then gives every view a
    /// friend.
    /// </summary>
    private void UpdateCells() {
        RecalculateViewsCount (_data.Count);
        UpdateViewFromDataSource (_data.Values);
    }

    /// <summary>
    /// Remove returns false when the id is absent, and the id is then added, so each call flips the
    /// id's state. Toggling 5 twice leaves the list as it was.
    /// </summary>
    public void ToggleSelection(long id) {
            if (!_selectedFriends.Remove (id)) {
                _selectedFriends.Add (id);
            }
    }	

    /// <summary>
    /// SendInvites builds its recipients from _selectedFriends, not from the IsSelected flags set
    /// here.
    /// </summary>
    public void SendToAll() {
        Logger.Log ("Select all and send");

        foreach (var c in this.Items.Items) {
            c.IsSelected = true;
        }

        SendInvites ();
    }

    public void SendInvites() {
        // Each selected id must still be a key in _data, or the lookup below throws; ClosePopup
        // clears both _data and the selection list.
        var plays = _selectedFriends.Count;

        Logger.Log ("Send invitations, count: " + plays);

        // With nothing selected, no invite call is made.
        if (plays == 0) {
            return;
        }

        // Recipients keep the order in which they were selected.
        string[] tos = new string[plays];
        for (int i = 0; i < plays; i++) {
            tos [i] = _data [_selectedFriends [i]].FacebookIdToken;
        }

        _facebookService.InviteFriends(tos, null, "the Heroes Rage");	
    }


    [Inject]
    public PopupQueue PopupQueue { get; set; }

    /// <summary>
    /// This popup joins the end of the queue, unlike the purchase popup, which uses AddFirst.
    /// </summary>
    public void ShowPopup()
    {
        PopupQueue.AddToQueue(this);
    }

    /// <summary>
    /// The popup leaves the queue before its data and the selection list are cleared.
    /// </summary>
    public void ClosePopup()
    {
        PopupQueue.RemoveFromQueue(this);

        Clear();
        _selectedFriends.Clear();
    }

    /// <summary>
    /// The two handlers attached in the constructor and in Initialize are detached here.
    /// </summary>
    public void Dispose()
    {
        VisibleProperty.OnChange -= VisibleProperty_OnChange;
        this._facebookService.OnLoginFinished -= OnFBLogin;
    }


    /// <summary>
    /// Called after grid update datasource or move items
    /// </summary>
    private void OnGridUpdated()
    {
        // The method returns early when there are no views or no data, because indexing item 0 or
        // DataSource[0] would fail.
        if (!Items.HasItems || DataSource.Count == 0)
            return;

        // The check compares Data by reference. IsFirst is true only while the first view holds
        // the very first data object, and IsLast works the same way for the final view.
        if (Items.GetItem(0).Data == DataSource[0])
            friendsGrid.IsFirst = true;
        else
            friendsGrid.IsFirst = false;

        if (Items.GetItem(Items.Count - 1).Data == DataSource[DataSource.Count - 1])
            friendsGrid.IsLast = true;
        else
            friendsGrid.IsLast = false;
    }

    /// <summary>
    /// Called when end-item exits visible area
    /// </summary>
    /// <param name="data"></param>
    private void ViewOnEndSwaped (FacebookFriendData data)
    {
        // The last view gets refilled, so its neighbour at Items.Count - 2 decides the new data,
        // and at least two views are expected. The first branch runs when there are more views
        // than friends, which means some views are free.
        var card = Items.GetItem (Items.Count - 2);
        if (Items.Count > DataSource.Count) {
            //pre is free  
            if (card.IsFree) {
                //calc free controllers behind
                var freeCount = 1;
                // This counts the unbroken run of free views that ends at the neighbour, walking
                // toward the start.
                for (int i = Items.Count - 3; i >= 0; i--) {
                    card = Items.GetItem (i);
                    if (card.IsFree) {
                        freeCount++;
                    } else {
                        break;
                    }
                }

                Debug.Log ("pre is free, free count:" + freeCount + ", eq:" + (freeCount + DataSource.Count == Items.Count));
                // If the free run plus the data count equals the view count, the last view wraps
                // to the first friend. For example, 5 views, 3 friends and 2 free views give 2 + 3
                // = 5, so the last view shows DataSource[0].
                if (freeCount + DataSource.Count == Items.Count) {
                    //go to start
                    Items.GetItem (Items.Count - 1).SetData (DataSource [0]);
                } else {
                    Items.GetItem (Items.Count - 1).Free ();
                }
            }  else {
                //pre isn't free
                var paperInd = DataSource.IndexOf (card.Data);

                Debug.Log ("pre isn't free, paperInd:" + paperInd + ", eq:" + (paperInd < DataSource.Count - 1));

                if (paperInd < DataSource.Count - 1) {
                    paperInd++;
                    Items.GetItem (Items.Count - 1).SetData (DataSource [paperInd]);
                } else {
                    Items.GetItem (Items.Count - 1).Free ();
                }
            }
        } else {
            // When views do not outnumber friends, the list always cycles. With 10 friends and the
            // neighbour at index 9, the last view gets index 0.
            var cardInd = DataSource.IndexOf (card.Data);
            if (cardInd < DataSource.Count - 1) {
                cardInd++;
            } else {
                //go to start
                cardInd = 0;
            }

            Items.GetItem (Items.Count - 1).SetData (DataSource [cardInd]);
        }
    }

    /// <summary>
    /// Called when start-item exits visible area
    /// </summary>
    /// <param name="data"></param>
    private void ViewOnStartSwaped(FacebookFriendData data)
    {
        // This mirrors ViewOnEndSwaped for the start of the grid. The first view is refilled based
        // on the view at index 1.
        var card = Items.GetItem(1);
        if (Items.Count > DataSource.Count)
        {
            //pre is free  
            if (card.IsFree)
            {
                //calc free controllers behind
                var freeCount = 1;
                // This counts the unbroken run of free views that begins at index 1, walking
                // toward the end.
                for (int i = 2; i < Items.Count; i++)
                {
                    card = Items.GetItem(i);
                    if (card.IsFree)
                    {
                        freeCount++;
                    }
                    else
                    {
                        break;
                    }
                }

                // A full free run means the first view wraps to the final friend. Otherwise the
                // first view is freed.
                if (freeCount + DataSource.Count == Items.Count)
                {
                    //go to end
                    Items.GetItem(0).SetData(DataSource[DataSource.Count - 1]);
                }
                else
                {
                    Items.GetItem(0).Free();
                }
            }
            else
            {
                //pre isn't free
                var paperInd = DataSource.IndexOf(card.Data);

                // The first view takes the friend just before the neighbour's friend. If the
                // neighbour shows index 0, the first view is freed.
                if (paperInd > 0)
                {
                    paperInd--;
                    Items.GetItem(0).SetData(DataSource[paperInd]);
                }
                else
                {
                    Items.GetItem(0).Free();
                }
            }
        }
        else
        {
            // Here the list always cycles: a neighbour at index 0 sends the first view to index
            // DataSource.Count - 1.
            var cardInd = DataSource.IndexOf(card.Data);

            if (cardInd > 0)
            {
                cardInd--;
            }
            else
            {
                //go to end
                cardInd = DataSource.Count - 1;
            }

            Items.GetItem(0).SetData(DataSource[cardInd]);
        }
    }

    /// <summary>
    /// Place data to cards
    /// </summary>
    /// <param name="data"></param>
    private void UpdateViewFromDataSource(IEnumerable<FacebookFriendData> data)
    {
        // After the data source is replaced, views with an index inside the data get the friend at
        // that index and any views beyond it are freed.
        UpdateDataSource(data);

        for (int i = 0; i < Items.Count; i++)
        {
            FacebookFriendContext view = Items.GetItem(i);
            if (i < DataSource.Count)
            {
                view.SetData(DataSource[i]);
            }
            else
            {
                view.Free();
            }
        }
    }

    /// <summary>
    /// Recreate cards
    /// </summary>
    /// <param name="count"></param>
    private void RecalculateViewsCount(int count)
    {
        // Handlers are detached before the views are dropped, so discarded views no longer call
        // the swap handlers.
        foreach (var item in Items.Items)
        {
            item.StartSwaped -= ViewOnStartSwaped;
            item.EndSwaped -= ViewOnEndSwaped;
        }

        Items.Clear();

        for (var i = 0; i < count; i++)
        {
            // Each new view receives a reference to this collection and has its swap events
            // attached.
            var popupTutorialCaseContext = new FacebookFriendContext(this);
            Items.Add(popupTutorialCaseContext);
            popupTutorialCaseContext.StartSwaped += ViewOnStartSwaped;
            popupTutorialCaseContext.EndSwaped += ViewOnEndSwaped;
        }
    }
}
