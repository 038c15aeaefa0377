/*
 * Mirrors three controller tuning values from a ControllerSettings object into bindable properties
 * and writes any change made through those properties back into that same object. The constructor
 * copies the current values first and attaches the change handlers afterwards. Dispose detaches
 * them, which stops any further writes into the settings.
 */
using System;
using EZData;
using QuaneRel.InputSystem;

public class ControllerSettingsContext : Context, IDisposable
{
    /// <summary>
    /// Every handler writes into this object, so edits made through this context change the
    /// caller's own instance.
    /// </summary>
    private readonly ControllerSettings _settings;

    public ControllerSettingsContext(ControllerSettings settings)
    {
        _settings = settings;

        // The values are copied before the handlers are attached, so loading them cannot trigger a
        // write-back of the same values into _settings.
        MaxAngle = _settings.MaxAngle;
        ForwardThreshold = _settings.ForwardThreshold;
        BackwardThreshold = _settings.BackwardThreshold;
        
        MaxAngleProperty.OnChange += maxAngleProperty_OnChange;
        ForwardThresholdProperty.OnChange += forwardThresholdProperty_OnChange;
        BackwardThresholdProperty.OnChange += backwardThresholdProperty_OnChange;
    }
  
    /// <summary>
    /// Visible has no change handler and never touches _settings.
    /// </summary>
    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty
    {
        get
        {
            return _privateVisibleProperty;
        }
    }

    public bool Visible
    {
        get {  return VisibleProperty.GetValue(); }
        set {  VisibleProperty.SetValue(value, false); }
    }
    

    private readonly Property<float> _privateMaxAngleProperty = new Property<float>();
    public Property<float> MaxAngleProperty
    {
        get
        {
            return _privateMaxAngleProperty;
        }
    }

    public float MaxAngle
    {
        get {  return MaxAngleProperty.GetValue(); }
        set {  MaxAngleProperty.SetValue(value, false); }
    }

    /// <summary>
    /// Runs on every change to MaxAngleProperty, whether it comes through MaxAngle or directly
    /// through the property, and copies the new value into the settings.
    /// </summary>
    private void maxAngleProperty_OnChange()
    {
        _settings.MaxAngle = MaxAngleProperty.GetValue();
    }

    private readonly Property<float> _privateForwardThresholdProperty = new Property<float>();
    public Property<float> ForwardThresholdProperty
    {
        get
        {
            return _privateForwardThresholdProperty;
        }
    }

    public float ForwardThreshold
    {
        get {  return ForwardThresholdProperty.GetValue(); }
        set {  ForwardThresholdProperty.SetValue(value, false); }
    }

    private void forwardThresholdProperty_OnChange()
    {
        _settings.ForwardThreshold = ForwardThresholdProperty.GetValue();
    }
    
    
    private readonly Property<float> _privateBackwardThresholdProperty = new Property<float>();
    public Property<float> BackwardThresholdProperty
    {
        get
        {
            return _privateBackwardThresholdProperty;
        }
    }

    public float BackwardThreshold
    {
        get {  return BackwardThresholdProperty.GetValue(); }
        set {  BackwardThresholdProperty.SetValue(value, false); }
    }

    private void backwardThresholdProperty_OnChange()
    {
        _settings.BackwardThreshold = BackwardThresholdProperty.GetValue();
    }
    /// <summary>
    /// Detaches only the three handlers added in the constructor; the properties keep their current
    /// values.
    /// </summary>
    public void Dispose()
    {
        MaxAngleProperty.OnChange -= maxAngleProperty_OnChange;
        ForwardThresholdProperty.OnChange -= forwardThresholdProperty_OnChange;
        BackwardThresholdProperty.OnChange -= backwardThresholdProperty_OnChange;
    }
}
