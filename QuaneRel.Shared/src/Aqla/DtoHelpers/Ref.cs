/*
 * Holds a struct value in a class instance and exposes it as an object through IWrapper. The
 * attribute marks public members such as S for implicit serialization. Equality and hashing depend
 * only on the wrapped value.
 */
using System;
using AqlaSerializer;
using QuaneRel;

namespace Aqla.DtoHelpers
{
    [SerializableType(ModelId = AModelId.All, ImplicitFields = ImplicitFieldsMode.AllPublic)]
    public class Ref<T> : IWrapper, IEquatable<T>, IEquatable<Ref<T>>, IEquatable<Getter<T>> where T : struct
    {
        public T S;

        object IWrapper.Value
        {
            get { return S; }
        }

        public Ref()
        {
        }

        public Ref(T s)
        {
            S = s;
        }

        public override int GetHashCode()
        {
            return S.GetHashCode();
        }

        /// <summary>
        /// Compares by content. Another IWrapper matches when its Value equals S, and any other
        /// object, such as a boxed T, is compared with S directly.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj == this)
            {
                return true;
            }
            var wr = obj as IWrapper;
            if (wr != null)
            {
                return S.Equals(wr.Value);
            }
            return S.Equals(obj);
        }

        public bool Equals(T other)
        {
            return S.Equals(other);
        }

        public bool Equals(Ref<T> other)
        {
            return Equals((object)other);
        }

        public bool Equals(Getter<T> other)
        {
            return S.Equals(other.S);
        }

        public override string ToString()
        {
            return S.ToString();
        }
    }
}
