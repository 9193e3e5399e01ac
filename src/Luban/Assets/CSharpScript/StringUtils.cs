using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// 字符串、十六进制、加解密和校验工具
/// </summary>
public class StringUtils
{
    /// <summary>
    /// 十六进制字符串转字节,忽略空格,大小写均可
    /// </summary>
    public static byte[] hexStringToBytes(string hex)
    {
        hex = hex.Replace(" ", "");
        byte[] bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
        {
            bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
        }
        return bytes;
    }

    /// <summary>
    /// 字节转大写十六进制字符串
    /// </summary>
    public static string bytesToHexString(byte[] bytes, string separator)
    {
        return BitConverter.ToString(bytes).Replace("-", separator);
    }

    public static byte[] DESEncrypt(byte[] data, byte[] key, byte[] iv)
    {
        using (DES des = DES.Create())
        {
            des.Key = key;
            return des.EncryptCbc(data, iv);
        }
    }

    /// <summary>
    /// DES解密,数据不对时返回null
    /// </summary>
    public static byte[] DESDecrypt(byte[] data, byte[] key, byte[] iv)
    {
        try
        {
            using (DES des = DES.Create())
            {
                des.Key = key;
                return des.DecryptCbc(data, iv);
            }
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    public static byte[] EncryptSha1(byte[] data)
    {
        return SHA1.HashData(data);
    }

    /// <summary>
    /// MD5,小写十六进制
    /// </summary>
    public static string MD5Encrypt(string str)
    {
        return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(str)));
    }

    public static uint CRC32(byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in data)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
        }
        return ~crc;
    }

    public static List<int> SplitIntStr(string str, char separator)
    {
        List<int> list = new List<int>();
        if (string.IsNullOrEmpty(str))
        {
            return list;
        }
        foreach (string item in str.Split(separator, StringSplitOptions.RemoveEmptyEntries))
        {
            list.Add(int.Parse(item));
        }
        return list;
    }

    public static string join<T>(IEnumerable<T> values, string separator)
    {
        return string.Join(separator, values);
    }
}
