/*
 * Turns objects into protobuf-net byte arrays and back, and passes command-based decoding on to an
 * IProtoTransfer that init must set before translate is called.
 */
using System;
using System.IO;
using ProtoBuf;
using UnityEngine;

namespace common
{
    public class ProtoMeditor
    {
        private static IProtoTransfer transfer;

        public static void init(IProtoTransfer pt)
        {
            transfer = pt;
        }

        /**
    * 序列化
    */
        public static byte[] encode<T>(T t)
        {
            // Null input gives null, not an empty array.
            if (t == null)
            {
                return null;
            }

            var memorystream = new MemoryStream();
            Serializer.Serialize(memorystream, t);
            // 保存二进制数据
            return memorystream.ToArray();
        }


        /**
         * 反序列化
         */
        public static T decode<T>(byte[] bytes)
        {
            var t = default(T);
            // Null or empty input returns default(T), which is null for reference types.
            if (bytes != null && bytes.Length > 0)
            {
                t = Serializer.Deserialize<T>(new MemoryStream(bytes));
            }
            return t;
        }

        public static object translate(int cmd, byte[] bytes)
        {
            // Guards against translate being called before init.
            if (transfer == null)
            {
                throw new Exception("未初始化IProtoTransfer对象");
            }
            return transfer.translate(cmd, bytes);
        }
        
    }
}
