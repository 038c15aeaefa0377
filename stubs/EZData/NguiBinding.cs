// Stand-in for NData's NguiBinding: the base of the components that show a context value found by
// Path; it binds on start, again whenever the context it reads changes, and unbinds when destroyed.
using System.Collections.Generic;
using EZData;
using UnityEngine;

public class NguiBinding : MonoBehaviour, IBinding
{
    public string Path;

    private bool _bound;

    public IList<string> ReferencedPaths
    {
        get { return new[] { Path }; }
    }

    public virtual void Awake()
    {
    }

    public virtual void Start()
    {
        if (!_bound)
        {
            UpdateBinding();
        }
    }

    public virtual void OnDestroy()
    {
        if (_bound)
        {
            _bound = false;
            Unbind();
        }
    }

    public void OnContextChange()
    {
        UpdateBinding();
    }

    public void UpdateBinding()
    {
        if (_bound)
        {
            Unbind();
        }
        _bound = true;
        Bind();
        OnChange();
    }

    /// <summary>
    /// The nearest data context on this object or above it.
    /// </summary>
    public NguiDataContext GetContext(string path)
    {
        for (var t = transform; t != null; t = t.parent)
        {
            var context = t.GetComponent<NguiDataContext>();
            if (context != null)
            {
                return context;
            }
        }
        return null;
    }

    protected virtual void Bind()
    {
    }

    protected virtual void Unbind()
    {
    }

    protected virtual void OnChange()
    {
    }
}
