/*
 * The enum is marked obsolete with error set to true, so any reference to it fails compilation.
 */
using System;

/// <summary>
/// DEPRECATED.
/// </summary>
[Obsolete("This class is obsolete. Use UserCellData.MemberStatus instead.", true)]
public enum UserRank
{
  Elder = 1,
  Inner_Circle = 2,
  Council = 3,
  Senior = 4,
  Acolyte = 5,
  Initiate = 6,
}
