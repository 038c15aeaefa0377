/*
 * Which way a binding copies values: both ways, model to view, or view to model.
 */
using UnityEngine;

public enum NguiBindingDirection
{
    TwoWay,
    ModelToViewOnly,
    ViewToModelOnly
}
