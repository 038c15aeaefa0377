/*
 * Shows each contextual hint at most once, only after the main tutorial is completed, and keeps
 * the keys of shown hints in server-side client storage. The constructor loads that key list,
 * either at once from the static LoadedBytes cache or asynchronously from storage under
 * "TutorialEvents". Every observable passed to AddObservable feeds its events into
 * ShowTutorialTip, which sizes and places the tip, then records the key and saves. Save serializes
 * the data, refreshes the static cache and sends it to storage. Dispose ends all hint
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using QuaneRel;
using QuaneRel.Utils;
using Ninject;
using SimpleLogger;
using UnityClient;
using UnityEngine;
using UniRx;
using Logger = SimpleLogger.Logger;

namespace Tutorial.EventSystem
{
    public class TutorialEventInfo
    {
        public string Description { get; set; }
        public Vector2 Position { get; set; }
        public Vector2 TipSize { get; set; }
        public string Key { get; set; }
        public TipInteractableElement InteractableElement { get; set; }
    }
    
    public class TutorialEventHandler : IDisposable
    {
        /// <summary>
        /// Static, so it is shared by every instance: once one instance has loaded or saved, later
        /// instances deserialize from here without a storage request.
        /// </summary>
        public static byte[] LoadedBytes;
        private readonly INetworkManager _networkManager;
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private readonly ProtobufSerializer<TutorialEventData> _serializer = new ProtobufSerializer<TutorialEventData>();
        private TutorialEventData _data;

        [Inject]
        public TutorialDataHandler TutorialDataHandler { get; set; }

        public TutorialEventHandler(INetworkManager networkManager)
        {
            _networkManager = networkManager;
            Load();
        }

        public void AddObservable(ITutorialEventObservable observable)
        {
            // The subscription goes into _disposable, so Dispose stops every observable added
            // here.
            observable.TutorialEvent.Subscribe(ShowTutorialTip).AddTo(_disposable);
        }

        private void ShowTutorialTip(TutorialEventInfo info)
        {
            // Until the remote load finishes, or when it fails, _data is null, so a hint raised then is skipped.
            if (_data == null || TutorialTip.Instance.Visible || !TutorialDataHandler.AllTutorialCompleted)
            {
                return;
            }

            // A key that is already in the stored list means this hint was shown before, so it is
            // never shown twice.
            if (!IsTipAvailableForObservable(info))
            {
                return;
            }

            // A zero TipSize means the event gave no size, so the tip falls back to its default
            // size.
            if (info.TipSize != Vector2.zero)
            {
                TutorialTip.Instance.SetSize(info.TipSize.x, info.TipSize.y);
            }
            else
            {
                TutorialTip.Instance.ResetSize();
            }

            // A zero Position is treated as unset and replaced by (0.5, 0.5); for example an event
            // with Position (0, 0) shows its tip at (0.5, 0.5).
            Vector2 position = (info.Position != Vector2.zero ? info.Position : Vector2.one * 0.5f);

            // If we using interactable element with this tip
            if (info.InteractableElement != null)
            {
                TutorialTip.Instance.ActivateInteractableElement(info.InteractableElement, position.x, position.y, info.Description, () =>
                {
                    TutorialTip.Instance.Visible = false;
                });
            }
            else
            {
                TutorialTip.Instance.ActivateInteractableElement(position.x, position.y, info.Description, () =>
                {
                    TutorialTip.Instance.Visible = false;
                });
            }
            
            // Mark this observable as used and save it to cloud
            MarkObservableAsUsed(info);
        }

        /// <summary>
        /// The key is recorded right after the tip is shown, not when the tip is closed.
        /// </summary>
        private void MarkObservableAsUsed(TutorialEventInfo info)
        {
            _data.Keys.Add(info.Key);
            Save();
        }

        private bool IsTipAvailableForObservable(TutorialEventInfo info)
        {
            Logger.Log("TutorialEventHandler -> IsTipAvailableForObservable");

            return !_data.Keys.Contains(info.Key);
        }

        /// <summary>
        /// Same test as IsTipAvailableForObservable, by key alone and without logging.
        /// </summary>
        public bool IsTipAvailableByKey(string key)
        {
            return !_data.Keys.Contains(key);
        }

        /// <summary>
        /// The static cache and the in-memory list change before the store request is sent; a
        /// failed store is only logged, so the key stays marked for this session.
        /// </summary>
        private void Save()
        {
            var storage = _serializer.SerializeToBytes(_data);

            LoadedBytes = storage;

            var data = new Dictionary<string, byte[]> { { "TutorialEvents", storage } };
            _networkManager.Client.MasterService.ClientStorageService.StoreAll(data).OnReceived += res =>
            {
                if(res.HasResult && res.Result)
                    return;

                Logger.Log(Logger.Level.Error, "TutorialEventHandler -> ClientStorageService.StoreAll  failed (E4401)");
            };
        }

        private void Load()
        {
            // Cached path: _data is ready synchronously, before any hint can arrive.
            if (LoadedBytes != null)
            {
                _data = _serializer.Deserialize(LoadedBytes);
                // Keys can be null after deserialization, so it is replaced with an empty list
                // before any Contains or Add uses it.
                if (_data.Keys == null)
                {
                    _data.Keys = new List<string>();
                }
            }
            else
            {
                _networkManager.Client.MasterService.ClientStorageService.RetrieveAll(new[] { "TutorialEvents" }).OnReceived += res =>
                {
                    // Three outcomes: the entry exists and is loaded; the request failed and _data
                    // stays null; or the request worked but no entry exists yet, so an empty list
                    // is created and stored.
                    if (res.HasResult && res.Result != null && res.Result.ContainsKey("TutorialEvents"))
                    {
                        var storage = res.Result["TutorialEvents"];
                        LoadedBytes = storage;
                        _data = _serializer.Deserialize(storage);

                        if (_data.Keys == null)
                        {
                            _data.Keys = new List<string>();
                        }
                    }
                    else if (!res.HasResult || res.Result == null)
                    {
                        Logger.Log<TutorialEventHandler>("ClientStorageService.RetrieveAll  failed (E4402)");
                    }
                    else
                    {
                        _data = new TutorialEventData { Keys = new List<string>() };
                        Save();
                    }
                };
            }
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}
