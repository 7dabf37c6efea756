/*
 * Turns DataSets and other objects into byte arrays with BinaryFormatter and back, optionally
 * passing the bytes through GZip. Each serializer has a matching reader: SerializeDataSet with
 * ReSerializable, SerializeObject with ReSerializeObject, and SerializeAndCompressObject, which
 * hands its bytes to CompressBytes, with ReSerializeCompressedObject, which runs Decompress first.
 * The methods share no state; each call uses its own MemoryStream.
 */
using System;
using System.Data;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;

namespace Core.Mes.Common
{
    public class Utility
    {
        /// <summary>
        /// DataSet Serialize
        /// </summary>
        /// <param name="ds"></param>
        public static byte[] SerializeDataSet(DataSet ds)
        {
            byte[] resultbytes = null;  
            ds.RemotingFormat = SerializationFormat.Binary; //設置數據集對象的序列化格式以二進制方式進行序列化：

            MemoryStream stream = new MemoryStream();   
            IFormatter formatter = new BinaryFormatter();   

            formatter.Serialize(stream, ds);  
            // The caller's DataSet is cleared and disposed here, after it has been written, so the
            // caller must not use it after this call.
            ds.Clear(); 
            ds.Dispose();
            ds = null;
            resultbytes = stream.ToArray(); 
            stream.Close(); 
            stream.Dispose();   
            stream = null;
            return resultbytes;
        }
        /// <summary>
        /// DataSet Reserializable (deserialize)
        /// </summary>
        /// <param name="buffer"></param>
        public static DataSet ReSerializable(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            // The stream already holds the original array, so emptying the local reference here
            // does not change the bytes read below.
            Array.Resize<byte>(ref buffer, 0); 
            IFormatter formatter = new BinaryFormatter();
            // Input that does not hold a serialized DataSet makes this cast throw.
            DataSet ds = (DataSet)formatter.Deserialize(stream);
            stream.Close();  
            stream.Dispose();
            return ds;  
        }
        /// <summary>
        /// Serialize object to byte
        /// </summary>
        /// <param name="obj"></param>
        public static byte[] SerializeObject(object obj)
        {
            byte[] resultbytes = null;
            MemoryStream stream = new MemoryStream();
            IFormatter formatter = new BinaryFormatter();

            formatter.Serialize(stream, obj);
            resultbytes = stream.ToArray();
            stream.Close();
            stream.Dispose();
            stream = null;
            return resultbytes;
        }
        /// <summary>
        /// Deserialize object by byte
        /// </summary>
        /// <param name="buffer"></param>
        public static object ReSerializeObject(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            IFormatter formatter = new BinaryFormatter();
            object result = formatter.Deserialize(stream);
            stream.Close();
            stream.Dispose();
            return result;
        }
        /// <summary>
        /// Serialize  Compress object to byte
        /// </summary>
        /// <param name="obj"></param>
        public static byte[] SerializeAndCompressObject(object obj)
        {
            byte[] resultbytes = null;
            MemoryStream stream = new MemoryStream();
            IFormatter formatter = new BinaryFormatter();

            formatter.Serialize(stream, obj);
            resultbytes = stream.ToArray();
            stream.Close();
            stream.Dispose();
            stream = null;
            // Compression runs on the finished serialized bytes, and ReSerializeCompressedObject
            // reverses the two steps in the opposite order.
            return CompressBytes(resultbytes);
        }
        /// <summary>
        /// Deserialize object by byte
        /// </summary>
        /// <param name="buffer"></param>
        public static object ReSerializeCompressedObject(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(Decompress(buffer));
            IFormatter formatter = new BinaryFormatter();
            object result = formatter.Deserialize(stream);
            stream.Close();
            stream.Dispose();
            return result;
        } 
        public static byte[] CompressBytes(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The GZipStream must be disposed before ms.ToArray, because disposing writes the
                // last compressed block and the GZip footer.
                using (GZipStream gs = new GZipStream(ms, CompressionMode.Compress))
                {
                    gs.Write(bytes, 0, bytes.Length);
                }
                // Only the local reference becomes empty, and the caller's array keeps its
                // contents.
                Array.Resize<byte>(ref bytes, 0);
                return ms.ToArray();
            }
        }

        public static byte[] Decompress(byte[] bytes)
        {
            byte[] array = new byte[4096]; 
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                using (GZipStream gs = new GZipStream(ms, CompressionMode.Decompress))
                {
                    using (MemoryStream tempstream = new MemoryStream())
                    {
                        int count = 0;
                        // The decompressed length is not known in advance, so output is copied in
                        // chunks of at most 4096 bytes until Read returns 0. For example, 10,000
                        // bytes could arrive as 4096, 4096 and 1808.
                        while ((count = gs.Read(array, 0, array.Length)) != 0)
                        {
                            tempstream.Write(array, 0, count);
                        }
                        return tempstream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Fills buffer from index 0 and returns how many bytes were stored. It stops at the end of
        /// the stream or when buffer is full.
        /// </summary>
        public static int ReadAllBytesFromStream(Stream stream, byte[] buffer)
        {
            int offset = 0, totalCount = 0;
            while (true)
            {
                // Each read asks for at most 100 bytes. Once offset reaches buffer.Length, the
                // requested count is 0, Read returns 0 and the loop ends, so a longer stream is
                // cut at the buffer size. For example, a 250-byte buffer with full reads gets 100,
                // 100 and 50, then 0.
                int bytesRead = stream.Read(buffer, offset, Math.Min(100, buffer.Length - offset));
                if (bytesRead == 0)
                    break;
                offset += bytesRead;
                totalCount += bytesRead;
            }
            return totalCount;
        }
    }
}
