/*
 * Binds a UI element to a TipInteractableElement found in the data context, so the tutorial tip
 * can lift the element out of its layout while it is highlighted and return it afterwards. Bind
 * subscribes to the element's activate, deactivate and hide events and gives it this
 * RectTransform, and Unbind removes the subscriptions. OnActivated records the original parent
 * that OnDeactivated later restores, so the two must run in that order.
 */
using UnityEngine;
using EZData;
using UnityClient;

public class NguiTipInteractableElementBinding : NguiBinding
{
    private Property<TipInteractableElement> _interactableElement;
    private RectTransform _rectTr;

    private UnityEngine.UI.LayoutGroup _layoutGroup;
    private Transform _initialParent;

    private void Awake()
    {
        _rectTr = GetComponent<RectTransform>();
    }

    protected override void Bind()
    {
        base.Bind();
        var dataContext = GetContext(Path);

        if (dataContext == null) { Debug.LogWarning("NguiTutorialParentBinding.UpdateBinding - context is null");
            return;
        }

        // Выбираю свойство из контекста Path по аннотации listener
        _interactableElement = dataContext.FindProperty<TipInteractableElement>(Path, this);
        // Events are hooked only on the value present at bind time, and later replacements are
        // reported through OnChange.
        if (_interactableElement != null)
        {
            _interactableElement.OnChange += OnChange;

            if (_interactableElement.GetValue() != null)
            {
                _interactableElement.GetValue().OnActivated += OnActivated;
                _interactableElement.GetValue().OnDeactivated += OnDeactivated;
                _interactableElement.GetValue().OnHide += OnHide;
                _interactableElement.GetValue().SetRectTransform(_rectTr);
            }
        }
    }

    protected override void Unbind()
    {
        base.Unbind();

        if (_interactableElement != null)
        {
            _interactableElement.OnChange -= OnChange;

            if (_interactableElement.GetValue() != null)
            {
                _interactableElement.GetValue().OnActivated -= OnActivated;
                _interactableElement.GetValue().OnDeactivated -= OnDeactivated;
            }
            _interactableElement = null;
        }
    }

    private void OnActivated()
    {
        // Disabling the parent's LayoutGroup stops it from rearranging its children once this
        // element leaves them.
        _layoutGroup = _rectTr.parent.GetComponent<UnityEngine.UI.LayoutGroup>();
        if (_layoutGroup != null)
        {
            _layoutGroup.enabled = false;
        }

        _initialParent = _rectTr.parent;
        // Assigning Transform.parent keeps the world position, so the element stays in place on
        // screen while it is drawn under the tip.
        _rectTr.parent = TutorialTip.Instance.RectTransform;
    }

    private void OnDeactivated()
    {
        _rectTr.parent = _initialParent;
    }

    private void OnHide()
    {
        NguiUtils.SetVisible(_rectTr,false);
    }
}
