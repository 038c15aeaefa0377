using System;

namespace QuaneRel
{
  /// <summary>
  /// Flags: values combine bitwise, and All covers both scopes.
  /// </summary>
  [Flags]
  public enum AModelId
  {
    None = 0,
    S2S = 1 << 0,
    WithClient = 1 << 1,
    All = S2S | WithClient,
    // the names the models are marked with: Client travels to the client only, the rest to both
    Client = WithClient,
    Common = All,
    Shared = All,
    Dto = All,
    GameBalance = All,
    StockVBalance = All,
    UniversalClientModel = All,
    ZeroAqla = All,
    ZeroAqlaAndGenericDto = All,
  }
}
