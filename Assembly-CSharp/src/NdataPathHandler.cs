/*
 * Keeps a protobuf-serializable map from path strings to lists of Types, plus a reflective
 * property lookup. Add appends a type under a path, creating the dictionary and list on first use,
 * so duplicate types are kept.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EZData;
using ProtoBuf;

[ProtoContract]
public class NdataPathHandler
{
    public static NdataPathHandler Instance { get; set; }

    [ProtoMember(1)]
    public Dictionary<string, List<Type>> Items { get; set; }

    public int Counter;

    public void Add(string path, Type type)
    {
        if (Items == null)
        {
            Items = new Dictionary<string, List<Type>>();
        }
        if (Items.ContainsKey(path))
        {
            Items[path].Add(type);
        }
        else
        {
            var types = new List<Type> {type};
            Items.Add(path, types);
        }
    }

    /// <summary>
    /// For a known path, reads a property named path + "Property" from this object's runtime type
    /// and adds it keyed by the first listed type. It returns false if the path or the property is
    /// missing. Dictionary.Add throws if that type is already a key.
    /// </summary>
    public bool GetPropertyBytPath(string path, ref Dictionary<Type, Property> properties)
    {

        if (Items.Count > 0)
        {
            if (Items.ContainsKey(path))
            {
                List<Type> types = Items[path];
                Counter++;
                foreach (var type in types)
                {
                    var propery = GetType().GetProperty(path + "Property");
                    if (propery != null)
                    {
                        var prope = propery.GetValue(this, null) as Property;
                        properties.Add(type, prope);
                        return true;
                    }
                }
            }
          
        }
        return false;
    }
}
