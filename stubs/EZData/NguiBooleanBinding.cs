// Stand-in for NData's NguiBooleanBinding: follows the bool property that Path names and hands each
// value to the view.
using EZData;

public abstract class NguiBooleanBinding : NguiBinding
{
    private Property<bool> _property;

    protected override void Bind()
    {
        base.Bind();
        var context = GetContext(Path);
        _property = context == null ? null : context.FindProperty<bool>(Path, this);
        if (_property != null)
        {
            _property.OnChange += OnChange;
        }
    }

    protected override void Unbind()
    {
        if (_property != null)
        {
            _property.OnChange -= OnChange;
            _property = null;
        }
        base.Unbind();
    }

    protected override void OnChange()
    {
        base.OnChange();
        if (_property != null)
        {
            ApplyNewValue(_property.GetValue());
        }
    }

    protected abstract void ApplyNewValue(bool newValue);
}
