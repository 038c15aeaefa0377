/*
 * Configure resolves seven panel objects from the Ninject kernel and hangs one delegate on each
 * one's VisibleProperty.OnChange. The panel and its delegate are stored under the same PanelType
 * in two dictionaries, so Dispose can later detach exactly that delegate. Configure must run
 * before GetVisiblePropertyByPanelType, and it may run again because it detaches everything first.
 */
using System;
using System.Collections.Generic;
using EZData;
using Ninject;
using QuaneRel.Chests;
using QuaneRel.Store;
using QuaneRel.Talents;
using QuaneRel.UI.Menu.Heroes;
using UnityClient.Messaging;
using MatchResultsContext = UI.Match.BattleResults.MatchResultsContext;

namespace UnityClient.UI
{
    /// <summary>
    /// Knows the visibility of the panels tutorial triggers watch, and posts a
    /// PanelVisiblePropertyCheckMessage on the global bus whenever one of them opens or closes.
    /// </summary>
    public class PanelOpenCloseChecker : IDisposable
    {
        private readonly IKernel _kernel;
        private readonly Dictionary<PanelType, IVisibleProperty> _panels = new Dictionary<PanelType, IVisibleProperty>();
        private readonly Dictionary<PanelType, NotifyPropertyChanged> _handlers = new Dictionary<PanelType, NotifyPropertyChanged>();

        public PanelOpenCloseChecker(IKernel kernel)
        {
            _kernel = kernel;
        }

        public void Configure()
        {
            // Without this, a second Configure would subscribe twice, and Dictionary.Add would
            // throw on the repeated PanelType.
            Dispose();
            Add(PanelType.VictoryChestPopup, _kernel.Get<VictoryChestPopup>());
            Add(PanelType.UnlockChestPopup, _kernel.Get<UnlockChestPopup>());
            Add(PanelType.Talents, _kernel.Get<TalentScreen>());
            Add(PanelType.Store, _kernel.Get<StoreScreen>());
            Add(PanelType.HeroesPick, _kernel.Get<HeroesPickContext>());
            Add(PanelType.MainMenu, _kernel.Get<MenuContext>());
            Add(PanelType.MatchResult, _kernel.Get<MatchResultsContext>());
        }

        public IVisibleProperty GetVisiblePropertyByPanelType(PanelType panelType)
        {
            // Throws KeyNotFoundException before Configure or after Dispose, since the dictionary
            // is empty then.
            return _panels[panelType];
        }

        private void Add(PanelType panelType, IVisibleProperty panel)
        {
            // The value is read when the change fires, so the message carries the new visibility.
            NotifyPropertyChanged handler = () => MessageBus.Global.Post(this, new PanelVisiblePropertyCheckMessage(panel.VisibleProperty.GetValue(), panelType));
            panel.VisibleProperty.OnChange += handler;
            _panels.Add(panelType, panel);
            _handlers.Add(panelType, handler);
        }

        public void Dispose()
        {
            foreach (var panel in _panels)
            {
                // Removal needs the very delegate added in Add; a new lambda would not match, and
                // the old handler would stay attached.
                panel.Value.VisibleProperty.OnChange -= _handlers[panel.Key];
            }
            _panels.Clear();
            _handlers.Clear();
        }
    }
}
