/*
 * Test context that exposes an injected TipInteractableElement to bindings and drives TutorialTip
 * with it.
 */
using EZData;
using Ninject;


public class TutorialTestContext : Context
{
    /// <summary>
    /// Wrapping the value in a VariableContext lets bindings follow it, and the injected setter
    /// writes through to it.
    /// </summary>
    public readonly VariableContext<TipInteractableElement> TotalCostTipInteractableEzVariableContext = new VariableContext<TipInteractableElement>(null);
    [Inject]
    public TipInteractableElement TotalCostTipInteractable
    {
        get { return TotalCostTipInteractableEzVariableContext.Value; }
        set { TotalCostTipInteractableEzVariableContext.Value = value; }
    }

    public void Activate()
    {
        // Deactivate is passed as the callback, so whatever ends the tip also hides it and clears
        // the current element.
        TutorialTip.Instance.ActivateInteractableElement(TotalCostTipInteractable
            ,
            " Test text Test text Test text Test text Test text Test text Test text Test text Test text Test text Test text",
            Deactivate);
        TutorialTip.Instance.Visible = true;
    }

    public void Deactivate()
    {
        TutorialTip.Instance.Visible = false;
        TutorialTip.Instance.DeactivateCurrentInteractableElement();
    }
}
