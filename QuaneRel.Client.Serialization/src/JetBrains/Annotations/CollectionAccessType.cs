using System;

namespace JetBrains.Annotations {
  /// <summary>
  /// UpdatedContent is 4 | 2 = 6, so it also sets the ModifyExistingContent bit; test with masks,
  /// not equality.
  /// </summary>
  [Flags]
  internal enum CollectionAccessType
  {
    /// <summary>
    /// No specific kind of use assumed, element is just ignored.
    /// </summary>
    None = 0,

    /// <summary>
    /// Method(s)/indexer(s)/property(s) that reads marked element.
    /// </summary>
    Read = 1,

    /// <summary>
    /// Method(s)/indexer(s)/property(s) that changes marked element.
    /// </summary>
    ModifyExistingContent = 2,

    /// <summary>
    /// Method(s)/indexer(s)/property(s) that changes marked element content by adding new elements.
    /// </summary>
    UpdatedContent = 4 | ModifyExistingContent,
  }
}
