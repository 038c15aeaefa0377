// Stand-in for NData's NguiCommandBinding: holds the context method that Path names, for the view
// to run when it is clicked.
using EZData;

public class NguiCommandBinding : NguiBinding
{
    protected Command _command;

    protected override void Bind()
    {
        base.Bind();
        var context = GetContext(Path);
        _command = context == null ? null : context.FindCommand(Path, this);
    }

    protected override void Unbind()
    {
        _command = null;
        base.Unbind();
    }
}
