using System;
using UniRx;

namespace Tutorial
{
    /// <summary>
    /// One part of a tutorial phase. Handlers form a chain: each shows its part and then shows its
    /// Successor. A handler shown without its predecessor having been shown is the one a saved
    /// phase resumes at, and gets DoWhenLoadAsFirst to set the screen up first.
    /// </summary>
    public abstract class TutorialHandler : IDisposable
    {
        /// <summary>
        /// Tutorial steps reported to Fuse (see TutorialDataHandler.FuseRegisterTutorialStep).
        /// </summary>
        public static class PhaseChain
        {
            public enum ChainStep
            {
                OpenHeroes = 8
            }
        }

        private bool _reachedThroughChain;

        protected readonly CompositeDisposable CompositeDisposable = new CompositeDisposable();

        public TutorialHandler Successor { get; set; }

        protected TutorialDataHandler TutorialDataHandler
        {
            get { return Tutorial.TutorialDataHandler.Instance; }
        }

        public virtual void Show()
        {
            if (!_reachedThroughChain)
            {
                DoWhenLoadAsFirst();
            }

            if (Successor != null)
            {
                Successor._reachedThroughChain = true;
            }
        }

        protected virtual void DoWhenLoadAsFirst()
        {
            SimpleLogger.Logger.Log("Tutorial resumes at " + GetType().Name);
        }

        /// <summary>
        /// Localized tutorial text; a literal "\n" in it becomes a line break.
        /// </summary>
        protected string GetTextByKey(string key)
        {
            return Language.Get(key, "localization").Replace("\\n", "\n");
        }

        /// <summary>
        /// Remembers this handler, so that phase 2 resumes here after a restart.
        /// </summary>
        protected void SaveCurrentHandlerToPhase2()
        {
            TutorialDataHandler.SavePhase2TutorialHandler(GetType().FullName);
        }

        protected void SaveCurrentHandlerToPhase3()
        {
            TutorialDataHandler.SavePhase3TutorialHandler(GetType().FullName);
        }

        protected void ShowSuccessor()
        {
            if (Successor != null)
            {
                Successor.Show();
            }
        }

        public virtual void Dispose()
        {
            CompositeDisposable.Clear();
        }
    }
}
