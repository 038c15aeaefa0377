using System;

namespace JetBrains.Annotations {
  /// <summary>
  /// Specify what is considered to be used implicitly when marked
  /// with <see cref="MeansImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>.
  /// </summary>
  [Flags]
  internal enum ImplicitUseTargetFlags
  {
    /// <summary>
    /// Equals Itself (1), so members are not covered unless Members or WithMembers is given.
    /// </summary>
    Default = Itself,
    /// <summary>
    /// Marked entity is considered used.
    /// </summary>
    Itself = 1,

    /// <summary>
    /// Members of entity marked with attribute are considered used.
    /// </summary>
    Members = 2,

    /// <summary>
    /// Value 3, both bits set.
    /// </summary>
    WithMembers = Itself | Members
  }
}
