/*
 * Bindable state for a store duration display: a visibility flag and a slider value, plus an
 * injected timer.
 */
using EZData;
using QuaneRel.Db.Model.Entities.Static;
using Ninject;

public class StoreDurationContext : Context
{
    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

    public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }

    /// <summary>
    /// Showing or hiding the display also turns the timer's string reloading on or off. Timer
    /// starts null, so Visible can only be set after injection.
    /// </summary>
    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set
        {
            VisibleProperty.SetValue(value);
            Timer.EnableStringReloading = value;
        }
    }

    public readonly VariableContext<UnityClient.Common.ITimer> TimerEzVariableContext = new VariableContext<UnityClient.Common.ITimer>(null);
    [Inject] public UnityClient.Common.ITimer Timer { get { return TimerEzVariableContext.Value; } set { TimerEzVariableContext.Value = value; } }

    public StoreDurationContext()
    {
    }
    
    private readonly Property<float> _privateSliderValueProperty = new Property<float>();

    public Property<float> SliderValueProperty { get { return _privateSliderValueProperty; } }

    public float SliderValue
    {
        get { return SliderValueProperty.GetValue(); }
        set { SliderValueProperty.SetValue(value); }
    }
}
