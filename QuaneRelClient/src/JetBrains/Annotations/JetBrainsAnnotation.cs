// ReSharper disable PartialTypeWithSinglePart
namespace JetBrains.Annotations
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Diagnostics;
  
  /// <summary>
  /// With Conditional, uses of this attribute stay in compiled metadata only when
  /// JETBRAINS_ANNOTATIONS is defined. The same holds for every attribute in this namespace. It may
  /// be applied to one class more than once.
  /// </summary>
  [AttributeUsage (AttributeTargets.Class, AllowMultiple = true), Conditional ("JETBRAINS_ANNOTATIONS")]
  internal sealed class AspRequiredAttributeAttribute : Attribute
  {
    internal AspRequiredAttributeAttribute (string attribute) {
      Attribute = attribute;
    }
  
    internal string Attribute { get; }
  }

  /// <summary>
  /// Property-only; the flag is fixed by the constructor.
  /// </summary>
  [AttributeUsage (AttributeTargets.Property), Conditional ("JETBRAINS_ANNOTATIONS")]
  internal sealed class AspTypePropertyAttribute : Attribute
  {
    internal bool CreateConstructorReferences { get; }

    internal AspTypePropertyAttribute (bool createConstructorReferences) {
      CreateConstructorReferences = createConstructorReferences;
    }
  }

  /// <summary>
  /// Assembly-level and repeatable; it carries one namespace name.
  /// </summary>
  [AttributeUsage (AttributeTargets.Assembly, AllowMultiple = true), Conditional ("JETBRAINS_ANNOTATIONS")]
  internal sealed class RazorImportNamespaceAttribute : Attribute
  {
    internal RazorImportNamespaceAttribute (string name) {
      Name = name;
    }

    internal string Name { get; }
  }

  /// <summary>
  /// Assembly-level and repeatable; it carries a type name and a field name as plain strings.
  /// </summary>
  [AttributeUsage (AttributeTargets.Assembly, AllowMultiple = true), Conditional ("JETBRAINS_ANNOTATIONS")]
  internal sealed class RazorInjectionAttribute : Attribute
  {
    internal RazorInjectionAttribute (string type, string fieldName)
    {
      Type = type;
      FieldName = fieldName;
    }

    internal string Type { get; }

    internal string FieldName { get; }
  }

  /// <summary>
  /// The attributes from here on carry no data. They are markers on methods, a property or a
  /// parameter, as their AttributeUsage states.
  /// </summary>
  [AttributeUsage (AttributeTargets.Method), Conditional ("JETBRAINS_ANNOTATIONS")]
  internal sealed class RazorHelperCommonAttribute : Attribute {}

  [AttributeUsage (AttributeTargets.Property), Conditional ("JETBRAINS_ANNOTATIONS")]
  internal sealed class RazorLayoutAttribute : Attribute {}

  [AttributeUsage (AttributeTargets.Method), Conditional ("JETBRAINS_ANNOTATIONS")]
  internal sealed class RazorWriteLiteralMethodAttribute: Attribute {}

  [AttributeUsage (AttributeTargets.Method), Conditional ("JETBRAINS_ANNOTATIONS")]
  internal sealed class RazorWriteMethodAttribute : Attribute {}

  [AttributeUsage (AttributeTargets.Parameter), Conditional ("JETBRAINS_ANNOTATIONS")]
  internal sealed class RazorWriteMethodParameterAttribute : Attribute {}

  /// <summary>
  /// Applies to any target; it has no Attribute suffix, so it is written as [NoReorder].
  /// </summary>
  [AttributeUsage (AttributeTargets.All), Conditional ("JETBRAINS_ANNOTATIONS")]
  internal sealed class NoReorder : Attribute {}
}
