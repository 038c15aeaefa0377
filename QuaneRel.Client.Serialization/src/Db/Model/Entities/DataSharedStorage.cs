using System;
using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
    /// <summary>
    /// Holds a value that several entities share; reads as the plain value (default when there is no storage).
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = 3)]
    public class DataSharedStorage<T>
    {
        public T Value { get; set; }

        public DataSharedStorage()
        {
        }

        public DataSharedStorage(T value)
        {
            Value = value;
        }

        public static implicit operator T(DataSharedStorage<T> storage)
        {
            return storage == null ? default(T) : storage.Value;
        }

        public static implicit operator DataSharedStorage<T>(T value)
        {
            return new DataSharedStorage<T>(value);
        }
    }
}
