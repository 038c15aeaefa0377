// Stand-in for NData's NguiDataContext: the component holding the context that the bindings under it
// read, resolving their dotted paths ("Hero.Name", "Items.SelectedItem.Title") by reflection.
using System;
using System.Reflection;
using EZData;
using UnityEngine;

public class NguiDataContext : MonoBehaviour
{
    private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    private Context _context;

    public Context GetContext()
    {
        return _context;
    }

    public virtual void SetContext(Context c)
    {
        _context = c;
        foreach (var binding in GetComponentsInChildren<NguiBinding>(true))
        {
            if (binding.GetContext(binding.Path) == this)
            {
                binding.OnContextChange();
            }
        }
    }

    public Property<T> FindProperty<T>(string path, IBinding binding)
    {
        // a variable context asked for as a property of its type gives its value; a new value binds again (OnContextChange)
        var found = Resolve(path, binding, "Property");
        var variable = found as VariableContext<T>;
        return variable != null ? new Property<T>(variable.Value) : found as Property<T>;
    }

    public Collection FindCollection(string path, IBinding binding)
    {
        return Resolve(path, binding, null) as Collection;
    }

    /// <summary>
    /// A command path names a public method of the context taking no arguments.
    /// </summary>
    public Command FindCommand(string path, IBinding binding)
    {
        var dot = path.LastIndexOf('.');
        var owner = dot < 0 ? _context : Resolve(path.Substring(0, dot), binding, null);
        if (owner == null)
        {
            return null;
        }
        var method = owner.GetType().GetMethod(path.Substring(dot + 1), Members, null, Type.EmptyTypes, null);
        return method == null ? null : (Command)Delegate.CreateDelegate(typeof(Command), owner, method);
    }

    /// <summary>
    /// Walks the path from the context. A child context behind a VariableContext or a collection's
    /// selection is followed, and the binding is told when it changes, so that it binds again.
    /// </summary>
    private object Resolve(string path, IBinding binding, string lastSuffix)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        object node = _context;
        var parts = path.Split('.');
        for (var i = 0; i < parts.Length && node != null; i++)
        {
            var last = i == parts.Length - 1;
            var collection = node as Collection;
            if (collection != null && parts[i] == "SelectedItem")
            {
                collection.OnSelectionChange -= binding.OnContextChange;
                collection.OnSelectionChange += binding.OnContextChange;
                node = collection.GetBaseItem(collection.SelectedIndex);
                continue;
            }
            node = (last && lastSuffix != null ? Member(node, parts[i] + lastSuffix) : null)
                ?? Member(node, parts[i] + "EzVariableContext")
                ?? Member(node, parts[i]);
            var variable = node as IVariableContext;
            if (variable != null)
            {
                variable.OnChange -= binding.OnContextChange;
                variable.OnChange += binding.OnContextChange;
                node = last && lastSuffix != null ? variable : variable.Value;
            }
        }
        return node;
    }

    private static object Member(object owner, string name)
    {
        for (var type = owner.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(name, Members | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                return field.GetValue(owner);
            }
            var property = type.GetProperty(name, Members | BindingFlags.DeclaredOnly);
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                return property.GetValue(owner, null);
            }
        }
        return null;
    }
}
