/*
 * Exposes a caption and a visibility flag as EZData properties for a game-mode popup. Configure
 * cancels any pending hide timer and picks a localized caption from the current game's mode. It
 * then shows the popup only if the caption is non-empty and schedules a UniRx timer to hide it.
 * Destroy cancels that timer and hides the popup at once.
 */
using System;
using EZData;
using QuaneRel.InGame;
using UniRx;

namespace UnityClient.GameMatch
{
    /// <summary>
    /// Names the game mode at the start of a capture-the-flag or protect-the-king match for
    /// SHOW_SECONDS; other modes show no popup.
    /// </summary>
    public class GameModePopup : EZData.Context
    {
        private const float SHOW_SECONDS = 3f;
        private const string LOCALIZATION_SHEET = "localization";

        private readonly INetworkManager _networkManager;
        private readonly Property<string> _privateCaptionProperty = new Property<string>();
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        /// <summary>
        /// Starts as Disposable.Empty so that Configure and Destroy can dispose it before any timer
        /// has been made.
        /// </summary>
        private IDisposable _hideDisposable = Disposable.Empty;

        public GameModePopup(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public void Configure()
        {
            // Disposing first stops a timer left by an earlier Configure from hiding the newly
            // shown popup early.
            _hideDisposable.Dispose();
            switch (_networkManager.Client.GameService.CurrentGame.GameType.ToCommon())
            {
                case GameModeCommon.Flag:
                    Caption = Language.Get("CTF_MODE", LOCALIZATION_SHEET);
                    break;
                case GameModeCommon.Ptk:
                    Caption = Language.Get("PTK_MODE", LOCALIZATION_SHEET);
                    break;
                default:
                    Caption = string.Empty;
                    break;
            }

            // Visibility follows the caption, so the empty caption of the default branch keeps the
            // popup hidden and starts no timer.
            Visible = !string.IsNullOrEmpty(Caption);
            if (Visible)
            {
                _hideDisposable = Observable.Timer(TimeSpan.FromSeconds(SHOW_SECONDS)).Subscribe(_ => Visible = false);
            }
        }

        public void Destroy()
        {
            _hideDisposable.Dispose();
            Visible = false;
        }

        public Property<string> CaptionProperty
        {
            get { return _privateCaptionProperty; }
        }

        public string Caption
        {
            get { return CaptionProperty.GetValue(); }
            set { CaptionProperty.SetValue(value, false); }
        }

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value, false); }
        }
    }
}
