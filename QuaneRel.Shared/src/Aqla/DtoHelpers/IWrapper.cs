/*
 * Exposes a wrapped object through a single untyped Value property.
 */
namespace Aqla.DtoHelpers
{
  public interface IWrapper
  {
    object Value { get; }
  }
}
