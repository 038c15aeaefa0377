/*
 * Exposes a bindable visibility flag, false at start, stored in a VariableContext that Visible
 * reads and writes.
 */
using EZData;
using ProtoBuf;

using Ninject;

using UnityClient.Flush;

public class FitContext : Context
{
    public readonly VariableContext<bool> VisibleEzVariableContext = new VariableContext<bool>(false);

	public FitContext() {}

    public bool Visible
    {
        get { return VisibleEzVariableContext.Value; }
        set { VisibleEzVariableContext.Value = value; }
    }

    public void Fit() { }
}
