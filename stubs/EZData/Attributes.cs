// Stand-in for NData (EZData) [Property] and [Variable]: marks of a context's bindable members.
using System;

namespace EZData
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class VariableAttribute : Attribute
    {
    }
}
