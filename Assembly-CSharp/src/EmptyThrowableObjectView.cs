/*
 * A view that satisfies IView and IParentable but ignores any parent it is given.
 */
using Uniject;
using QuaneRel.Heroes.Models;
using UnityClient.Common;
using UnityClient.PoolManager;
using UnityEngine;

public class EmptyThrowableObjectView : IView
    , IParentable
{
    public void SetParent(ITransform parent)
    { }
}
