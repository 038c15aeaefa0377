/*
 * Whether a binding starts from the model's value or from the view's value.
 */
using UnityEngine;

public enum NguiBindingInitialValue
{
    TakeFromModel,
    TakeFromView
}
