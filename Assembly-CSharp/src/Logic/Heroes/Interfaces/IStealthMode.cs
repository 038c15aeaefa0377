using UniRx;

namespace Logic.Heroes.Interfaces
{
    /// <summary>
    /// Hides a hero while stealth is active.
    /// </summary>
    public interface IStealthMode
    {
        IReactiveProperty<bool> IsActive { get; }

        /// <summary>
        /// true: the hero is shown with the stealth material; false: the hero is not shown at all.
        /// </summary>
        void Configure(bool totalyInvisible);

        void Activate();

        void Deactivate();
    }
}
