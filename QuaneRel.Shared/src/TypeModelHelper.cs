/*
 * Lets a TypeModel serialize to and deserialize from byte arrays by wrapping them in a
 * MemoryStream that is disposed after each call. The Deserialize overloads differ only in whether
 * an existing instance is handed to the model and whether the result is cast to T. The overloads
 * without an instance pass null.
 */
using System;
using System.IO;
using AqlaSerializer.Meta;

namespace QuaneRel
{
    public static class TypeModelHelper
    {
        public static object Deserialize(this TypeModel model, byte[] arg, Type type)
        {
            using (var ms = new MemoryStream(arg))
            {
                return model.Deserialize(ms, null, type);
            }
        }

        public static object Deserialize(this TypeModel model, byte[] arg, object obj, Type type)
        {
            using (var ms = new MemoryStream(arg))
            {
                return model.Deserialize(ms, obj, type);
            }
        }

        public static T Deserialize<T>(this TypeModel model, byte[] arg)
        {
            using (var ms = new MemoryStream(arg))
            {
                return (T) model.Deserialize(ms, null, typeof (T));
            }
        }

        public static T Deserialize<T>(this TypeModel model, byte[] arg, object obj)
        {
            using (var ms = new MemoryStream(arg))
            {
                return (T) model.Deserialize(ms, obj, typeof (T));
            }
        }

        public static byte[] Serialize(this TypeModel model, object arg)
        {
            using (var ms = new MemoryStream())
            {
                model.Serialize(ms, arg);
                // ToArray copies only the written bytes, so the returned array is exactly the
                // serialized length.
                return ms.ToArray();
            }
        }
    }
}
