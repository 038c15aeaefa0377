namespace Aqla.DtoHelpers
{
    /// <summary>
    /// A read-side holder of a value; a Ref equals it when both hold equal values.
    /// </summary>
    public struct Getter<T> where T : struct
    {
        public T S;
    }
}
