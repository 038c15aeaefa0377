using System;

namespace JetBrains.Annotations {
  /// <summary>
  /// Specify what is considered to be used implicitly for marked elements being analyzed.
  /// <seealso cref="MeansImplicitUseAttribute"/>
  /// </summary>
  [Flags]
  internal enum ImplicitUseKindFlags
  {
    /// <summary>
    /// Default is 1 | 2 | 4 = 7, so InstantiatedNoFixedConstructorSignature (8) is not included. C#
    /// allows it to be declared before the members it combines.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

    /// <summary>
    /// Only entity marked with attribute considered used.
    /// </summary>
    Access = 1,

    /// <summary>
    /// Indicates implicit assignment to a member.
    /// </summary>
    Assign = 2,

    /// <summary>
    /// Indicates implicit instantiation of a type with fixed constructor signature.
    /// That means any unused constructor parameters won't be reported as such.
    /// </summary>
    InstantiatedWithFixedConstructorSignature = 4,

    /// <summary>
    /// Indicates implicit instantiation of a type without explicit usage of constructors.
    /// </summary>
    InstantiatedNoFixedConstructorSignature = 8,
  }
}
