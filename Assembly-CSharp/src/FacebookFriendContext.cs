using System;
using EZData;
using UnityEngine;
using UnityEngine.UI;
using QuaneRel.Client;

// FacebookFriendContext
public class FacebookFriendContext : CycleItemContext
{
    #region Events

    /// <summary>
    /// This event fires when the item has been moved to the top of the list
    /// </summary>
    public event Action<FacebookFriendData> StartSwaped = a => { };

    /// <summary>
    /// This event fires when the item has been moved to the bottom of the list
    /// </summary>
    public event Action<FacebookFriendData> EndSwaped = a => { };

    /// <summary>
    /// This event fires when the item has been moved to the middle of the list
    /// bool reflects whether the item is moving to the top of the list or not... 
    /// </summary>
    public event Action<FacebookFriendData, bool> ItemRemoved = (a, b) => { };

    #endregion

    #region Fields

    private readonly FacebookFriends _friendCarousel;

    #endregion

    #region Properties

    public Property<bool> HasPhotoProperty
    {
        get { return this._privateHasPhotoProperty; }
    }
    private readonly Property<bool> _privateHasPhotoProperty = new Property<bool>();
    public bool HasPhoto
    {
        get { return this.HasPhotoProperty.GetValue(); }
        set { this.HasPhotoProperty.SetValue(value); }
    }

    public Property<Texture2D> PhotoProperty { get { return _photoProperty; } }
    private readonly Property<Texture2D> _photoProperty = new Property<Texture2D>();
    public Texture2D Photo { get { return PhotoProperty.GetValue(); } set { PhotoProperty.SetValue(value); } }

    public Property<string> NameProperty
    {
        get { return this._privateNameProperty; }
    }
    private readonly Property<string> _privateNameProperty = new Property<string>();
    public string Name
    {
        get { return this.NameProperty.GetValue(); }
        set { this.NameProperty.SetValue(value); }
    }

    public Property<bool> IsSelectedProperty
    {
        get { return this._privateIsSelectedProperty; }
    }
    private readonly Property<bool> _privateIsSelectedProperty = new Property<bool>();
    public bool IsSelected
    {
        get
        {
            return this.IsSelectedProperty.GetValue();
        }
        set
        {
            // Only a real change toggles the carousel, and rows with FacebookId 0 never do.
            if (IsSelectedProperty.GetValue() != value)
            {
                this.IsSelectedProperty.SetValue(value);
                if (_friendCarousel != null)
                {
                    if (FacebookId != 0)
                        _friendCarousel.ToggleSelection(FacebookId);
                }
            }
        }
    }

    public Property<long> FacebookIdProperty
    {
        get { return this._privateFacebookIdProperty; }
    }
    private readonly Property<long> _privateFacebookIdProperty = new Property<long>();
    public long FacebookId
    {
        get { return this.FacebookIdProperty.GetValue(); }
        set { this.FacebookIdProperty.SetValue(value); }
    }

    public new FacebookFriendData Data
    {
        get { return (FacebookFriendData)base.Data; }
    }

    #endregion

    #region Constructors

    public FacebookFriendContext(FacebookFriends context)
    {
        _friendCarousel = context;

        Free();
    }
    #endregion

    #region Methods

    /// <summary>
    /// Name and IsSelected are set before FacebookId; IsSelected is bound straight from the data
    /// without toggling the carousel.
    /// </summary>
    public override void SetData(ICycleItemData data)
    {
        base.SetData(data);

        Name = Data.Name;
        IsSelectedProperty.SetValue(Data.IsSelected);
        FacebookId = Data.FacebookId;

        // The photo is applied only when a texture arrives; on failure HasPhoto keeps its previous
        // value.
        FacebookPhotosRepository.Instance.LoadNamedPhoto(Data.Name, Data.PhotoUrl, tex =>
        {
            if (tex != null)
            {
                Photo = tex;
                HasPhoto = true;
            }
        });
    }

    /// <summary>
    /// Moving first to last raises EndSwaped, last to first StartSwaped, any other move ItemRemoved
    /// with whether it lands at the top.
    /// </summary>
    public override void OnItemMove(int from, int to)
    {
        _friendCarousel.Items.MoveItem(from, to);

        if (from == 0 && to == _friendCarousel.Items.Count - 1) EndSwaped(Data);
        else if (from == _friendCarousel.Items.Count - 1 && to == 0) StartSwaped(Data);
        else ItemRemoved(Data, to == 0);
    }

    #endregion

    #region ContextMethods

    /// <summary>
    /// Flips selection, which also toggles the friend in the carousel through IsSelected.
    /// </summary>
    public void Select()
    {
        IsSelected = !IsSelected;
    }

    #endregion
}
