// Stand-in for Accord.NET's Accord.IO.Serializer and SerializerCompression, written from the
// program's callers: Save/Load of [Serializable] objects to streams and files, and DeepClone,
// over BinaryFormatter (optionally GZip-compressed).
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

namespace Accord.IO
{
    public enum SerializerCompression
    {
        None,
        GZip
    }

    public static class Serializer
    {
        public static void Save<T>(T obj, Stream stream, SerializerCompression compression = SerializerCompression.None)
        {
            if (compression == SerializerCompression.GZip)
            {
                using (var gzip = new GZipStream(stream, CompressionMode.Compress, true))
                    new BinaryFormatter().Serialize(gzip, obj);
            }
            else
            {
                new BinaryFormatter().Serialize(stream, obj);
            }
        }

        public static void Save<T>(T obj, string path, SerializerCompression compression = SerializerCompression.None)
        {
            using (var file = new FileStream(path, FileMode.Create))
                Save(obj, file, compression);
        }

        public static T Load<T>(Stream stream, SerializerCompression compression = SerializerCompression.None)
        {
            if (compression == SerializerCompression.GZip)
            {
                using (var gzip = new GZipStream(stream, CompressionMode.Decompress, true))
                    return (T)new BinaryFormatter().Deserialize(gzip);
            }
            return (T)new BinaryFormatter().Deserialize(stream);
        }

        public static bool Load<T>(Stream stream, out T value, SerializerCompression compression = SerializerCompression.None)
        {
            value = Load<T>(stream, compression);
            return true;
        }

        public static bool Load<T>(string path, out T value, SerializerCompression compression = SerializerCompression.None)
        {
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read))
                return Load(file, out value, compression);
        }

        public static T DeepClone<T>(this T obj)
        {
            using (var stream = new MemoryStream())
            {
                Save(obj, stream);
                stream.Position = 0;
                return Load<T>(stream);
            }
        }
    }
}
