namespace JetBrains.Annotations {
  /// <summary>
  /// Indicates the type of assertion contract which is provided by method via <see cref="AssertionMethodAttribute"/> attribute.
  /// </summary>
  internal enum AssertionConditionType
  {
    /// <summary>
    /// Indicates that annotated parameter should be evaluated to true.
    /// </summary>
    IS_TRUE = 0,

    /// <summary>
    /// Indicates that annotated parameter should be evaluated to false.
    /// </summary>
    IS_FALSE,

    /// <summary>
    /// Indicates that annotated parameter should be evaluated to null value.
    /// </summary>
    IS_NULL,

    /// <summary>
    /// Indicates that annotated parameter should be evaluated to not null value.
    /// </summary>
    IS_NOT_NULL,
  }
}
