/*
 * Loads an encrypted binary bundle of spreadsheet tables from streaming assets, turns each table
 * into a list of records by reflection, and answers lookups against those lists. ReadBin decrypts
 * the file and splits it into raw byte blocks, one per table. GetLocalDataListByClass parses a
 * block the first time it is requested: it fills each public field of a new record from the
 * stream, then caches the list, an index by id and the table's column FieldInfos. Every lookup
 * method goes through that parse first, then uses the id index or a linear scan. Init must run
 * before any lookup, because without the bundle every table comes back as an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using lo;
using Newtonsoft.Json;
using UnityEngine;

public sealed class LocalDataUtil {
    /// <summary>
    /// Holds raw table blocks keyed by name. ReadBin fills it, and each entry is removed as soon as
    /// its table is parsed.
    /// </summary>
    private static Dictionary<string, byte[]> excelBinDict = new Dictionary<string, byte[]>();
    private static readonly string KEY_ID = "id";
    /// <summary>
    /// Holds parsed tables keyed by name. Each value is a List&lt;T&gt; stored as object and cast
    /// back on a later request.
    /// </summary>
    private static Dictionary<string, object> excelDict = new Dictionary<string, object>();
    /// <summary>
    /// Maps a table name to an index from boxed id value to record. An entry exists only for tables
    /// whose header has an "id" column.
    /// </summary>
    private static Dictionary<string, Dictionary<object, object>> cacheIdDict = new Dictionary<string, Dictionary<object, object>>();
    /// <summary>
    /// Maps a table name to the FieldInfos of its header columns that match a field on the record
    /// type, in header order.
    /// </summary>
    private static Dictionary<string, List<FieldInfo>> cacheFieldDict = new Dictionary<string, List<FieldInfo>>();
    /// <summary>
    /// Scratch buffers shared by every ReadValue and ReadArrayValue call, so those reads must not
    /// run at the same time.
    /// </summary>
    private static readonly byte[] bytes2 = new byte[2];
    private static readonly byte[] bytes4 = new byte[4];
    private static readonly byte[] bytes8 = new byte[8];
    private static readonly Type TypeStr = typeof(string);
    private static readonly Type TypeBool = typeof(bool);
    private static readonly Type TypeByte = typeof(byte);
    private static readonly Type TypeUshort = typeof(ushort);
    private static readonly Type TypeShort = typeof(short);
    private static readonly Type TypeInt = typeof(int);
    private static readonly Type TypeUint = typeof(uint);
    private static readonly Type TypeLong = typeof(long);
    private static readonly Type TypeUlong = typeof(ulong);
    private static readonly Type TypeFloat = typeof(float);
    private static readonly Type TypeDouble = typeof(double);
    private static readonly Type TypeStrArr = typeof(string[]);
    private static readonly Type TypeBoolArr = typeof(bool[]);
    private static readonly Type TypeByteArr = typeof(byte[]);
    private static readonly Type TypeUshortArr = typeof(ushort[]);
    private static readonly Type TypeShortArr = typeof(short[]);
    private static readonly Type TypeIntArr = typeof(int[]);
    private static readonly Type TypeUintArr = typeof(uint[]);
    private static readonly Type TypeLongArr = typeof(long[]);
    private static readonly Type TypeUlongArr = typeof(ulong[]);
    private static readonly Type TypeFloatArr = typeof(float[]);
    private static readonly Type TypeDoubleArr = typeof(double[]);


    public static void Init() {
        // Order matters: ReadBin fills the raw blocks, InitData parses both tables from them, and
        // InitFilter runs last, after both tables are parsed.
        ReadBin();
        InitData();
        InitFilter();
    }

    private static void ReadBin() {
        try {
            Stream s = null;
            byte[] data = File.ReadAllBytes(string.Format("{0}/Bin/localdata.bytes", Application.streamingAssetsPath));
            // Pads the key string to at least 16 characters so that both 8-character slices below
            // exist. The first 8 ASCII bytes are the DES key and the next 8 are the IV.
            var key = "DES_KEY_PLACEHOLDER".PadRight(16, '0');
            byte[] keyBytes = System.Text.Encoding.ASCII.GetBytes(key.Substring(0, 8));
            byte[] ivBytes = System.Text.Encoding.ASCII.GetBytes(key.Substring(8, 8));
            byte[] decrypt = null;
            try {
                decrypt = StringUtils.DESDecrypt(data, keyBytes, ivBytes);
            } catch (Exception e) {
                Debug.Log(e.Message);
                // Returning here leaves excelBinDict empty, so every later parse finds no block
                // and yields an empty list.
                return;
            }
            s = new MemoryStream(decrypt);
            s.Position = 0;
            // Container layout in BitConverter's native byte order: a ushort table count, then for
            // each table a ushort name length, the UTF-8 name, an int32 data size and that many
            // data bytes.
            byte[] bytes2 = new byte[2];
            s.Read(bytes2, 0, 2);
            int count = BitConverter.ToUInt16(bytes2, 0);
            for (int i = 0; i < count; i++) {
                s.Read(bytes2, 0, 2);
                int length = BitConverter.ToUInt16(bytes2, 0);
                byte[] nameBytes = new byte[length];
                s.Read(nameBytes, 0, length);
                string name = System.Text.Encoding.UTF8.GetString(nameBytes);
                byte[] bytes4 = new byte[4];
                s.Read(bytes4, 0, 4);
                int dataSize = BitConverter.ToInt32(bytes4, 0);
                byte[] dataBytes = new byte[dataSize];
                s.Read(dataBytes, 0, dataSize);
                // A repeated name replaces the earlier block. The name must equal the record
                // type's FullName for GetLocalDataListByClass to find it.
                excelBinDict[name] = dataBytes;
            }
            s.Close();
            s.Dispose();
        } catch (Exception e) {
            Debug.Log(string.Format("读取bin文件时发生错误:{0}", e.Message));
        }
    }

    /// <summary>
    /// Calls the list getter first, so the table is parsed and its id index built before the
    /// lookup. Keys are boxed and compared with Equals, so TId must match the stored id type: an
    /// int 5 does not find a long 5.
    /// </summary>
    internal static T GetLocalDataById<T, TId>(TId id, string className) where T : new() {
        var datas = GetLocalDataListByClass<T>(className);
        if (datas == null || datas.Count == 0) {
            return default(T);
        }
        if (cacheIdDict.ContainsKey(className)) {
            var dict = cacheIdDict[className];
            if (dict.ContainsKey(id)) {
                return (T)dict[id];
            }
        }
        return default(T);
    }

    internal static T GetLocalDataByField<T>(string fieldName, object fieldValue, string className) where T : new() {
        var datas = GetLocalDataListByClass<T>(className);
        if (datas == null || datas.Count == 0) {
            return default(T);
        }
        // A non-empty list means the table has been parsed and its column list cached. Only fields
        // named in the table header can be searched.
        var field = cacheFieldDict[className].Find((item) => item.Name == fieldName);
        if (field == null) {
            return default(T);
        }
        // Coerces the argument to the field's type so that the boxed Equals below can match. For
        // example, the string "3" becomes int 3 for an int field.
        if (fieldValue.GetType() != field.FieldType) {
            fieldValue = Convert.ChangeType(fieldValue, field.FieldType);
        }
        // Searches by "id" use the index instead of a scan. If the index misses, the scan below
        // still runs.
        if (fieldName == KEY_ID && cacheIdDict.ContainsKey(className)) {
            var dict = cacheIdDict[className];
            if (dict.ContainsKey(fieldValue)) {
                return (T)dict[fieldValue];
            }
        }
        // Returns the first matching record in file order.
        for (int i = 0, length = datas.Count; i < length; i++) {
            T t = datas[i];
            if (field.GetValue(t).Equals(fieldValue)) {
                return t;
            }
        }
        return default(T);
    }

    /// <summary>
    /// Works like GetLocalDataByField but collects matches in file order. Searches by id also scan
    /// here, because the index holds one record per id.
    /// </summary>
    internal static List<T> GetMultiLocalDataByField<T>(string fieldName, object fieldValue, string className, int maxCount = int.MaxValue) where T : new() {
        var datas = GetLocalDataListByClass<T>(className);
        var result = new List<T>();
        if (datas == null || datas.Count == 0) {
            return result;
        }
        var field = cacheFieldDict[className].Find((item) => item.Name == fieldName);
        if (field == null) {
            return result;
        }
        if (fieldValue.GetType() != field.FieldType) {
            fieldValue = Convert.ChangeType(fieldValue, field.FieldType);
        }
        for (int i = 0, length = datas.Count; i < length; i++) {
            T t = datas[i];
            if (field.GetValue(t).Equals(fieldValue)) {
                result.Add(t);
                // The check runs after each add, so any maxCount below 1 still returns one match.
                if (result.Count >= maxCount) {
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// With no className, the type's FullName is used as the cache key. Raw blocks and the caches
    /// it fills are always keyed by typeof(T).FullName.
    /// </summary>
    internal static List<T> GetLocalDataListByClass<T>(string className = null) where T : new() {
        if (string.IsNullOrEmpty(className)) {
            className = typeof(T).FullName;
        }
        if (excelDict.ContainsKey(className)) {
            return (List<T>)excelDict[className];
        }
        List<T> datas = new List<T>();
        Type t = typeof(T);
        // The empty list is not cached, so a later call checks for the block again.
        if (!excelBinDict.ContainsKey(t.FullName)) {
            return datas;
        }
        byte[] bytes = excelBinDict[t.FullName];
        string[] fieldNames = null;
        // Drops the raw block once it is taken, so each block is parsed at most once.
        excelBinDict.Remove(t.FullName);
        MemoryStream stream = new MemoryStream(bytes);
        stream.Position = 0;
        byte[] itemHeader = new byte[2];
        int num = 0;
        // Block layout: a ushort length and a leading section of that many bytes, which is skipped
        // here.
        stream.Read(itemHeader, 0, itemHeader.Length);
        num = BitConverter.ToUInt16(itemHeader, 0);
        stream.Seek(num, SeekOrigin.Current);
        // Next comes a ushort length and the comma-separated column names, for example "id,name".
        stream.Read(itemHeader, 0, itemHeader.Length);
        num = BitConverter.ToUInt16(itemHeader, 0);
        byte[] nameBytes = new byte[num];
        stream.Read(nameBytes, 0, nameBytes.Length);
        fieldNames = System.Text.Encoding.UTF8.GetString(nameBytes).Split(',');
        string key = KEY_ID;
        bool hasKey = fieldNames.Contains(key);
        Dictionary<object, object> cacheDict = null;
        if (hasKey) {
            // A later record with the same id replaces the earlier one in this index.
            cacheDict = cacheIdDict[t.FullName] = new Dictionary<object, object>();
        }
        FieldInfo[] fields = t.GetFields();
        List<FieldInfo> fieldList = new List<FieldInfo>();
        cacheFieldDict[t.FullName] = fieldList;
        // Column names with no matching field are dropped. Fields with no matching column are
        // still read below.
        for (int i = 0, length = fieldNames.Length; i < length; i++) {
            string fieldName = fieldNames[i];
            for (int j = 0; j < fields.Length; j++) {
                if (fields[j].Name == fieldName) {
                    fieldList.Add(fields[j]);
                    break;
                }
            }
        }
        // The ushort record count limits a table to 65535 records.
        stream.Read(itemHeader, 0, itemHeader.Length);
        int count = BitConverter.ToUInt16(itemHeader, 0);
        for (int i = 0; i < count; i++) {
            T obj = Activator.CreateInstance<T>();
            // Values are read in the order GetFields returns the fields, not in header order, so
            // the writer must store each record's values in that order.
            for (int j = 0, length = fields.Length; j < length; j++) {
                FieldInfo field = fields[j];
                object fieldResult;
                if (field.FieldType.IsArray) {
                    fieldResult = ReadArrayValue(stream, field.FieldType);
                } else {
                    fieldResult = ReadValue(stream, field.FieldType);
                }
                field.SetValue(obj, fieldResult);
                if (hasKey && field.Name == key) {
                    cacheDict[fieldResult] = obj;
                }
            }
            datas.Add(obj);
        }
        excelDict[t.FullName] = datas;
        stream.Close();
        stream.Dispose();
        return datas;
    }

    /// <summary>
    /// Reads one scalar: bool and byte take 1 byte, short and ushort 2, int, uint and float 4,
    /// long, ulong and double 8. A string is a ushort byte length followed by UTF-8 bytes.
    /// </summary>
    private static object ReadValue(MemoryStream stream, Type type) {
        if (type == TypeInt) {
            stream.Read(bytes4, 0, 4);
            return BitConverter.ToInt32(bytes4, 0);
        } else if (type == TypeStr) {
            stream.Read(bytes2, 0, 2);
            byte[] strBytes = new byte[BitConverter.ToUInt16(bytes2, 0)];
            stream.Read(strBytes, 0, strBytes.Length);
            return System.Text.Encoding.UTF8.GetString(strBytes);
        } else if (type == TypeUint) {
            stream.Read(bytes4, 0, 4);
            return BitConverter.ToUInt32(bytes4, 0);
        } else if (type == TypeBool) {
            return stream.ReadByte() > 0;
        } else if (type == TypeByte) {
            return (byte)stream.ReadByte();
        } else if (type == TypeUshort) {
            stream.Read(bytes2, 0, 2);
            return BitConverter.ToUInt16(bytes2, 0);
        } else if (type == TypeShort) {
            stream.Read(bytes2, 0, 2);
            return BitConverter.ToInt16(bytes2, 0);
        } else if (type == TypeUlong) {
            stream.Read(bytes8, 0, 8);
            return BitConverter.ToUInt64(bytes8, 0);
        } else if (type == TypeLong) {
            stream.Read(bytes8, 0, 8);
            return BitConverter.ToInt64(bytes8, 0);
        } else if (type == TypeFloat) {
            stream.Read(bytes4, 0, 4);
            return BitConverter.ToSingle(bytes4, 0);
        } else if (type == TypeDouble) {
            stream.Read(bytes8, 0, 8);
            return BitConverter.ToDouble(bytes8, 0);
        }
        // Any other type is stored as JSON behind a ushort byte length and deserialized into the
        // field's type.
        stream.Read(bytes2, 0, 2);
        int jsonLength = BitConverter.ToUInt16(bytes2, 0);
        // A length of 0 means no value, so the field is set to null (or the default for a value
        // type).
        if (jsonLength == 0) {
            return null;
        }
        byte[] jsonBytes = new byte[jsonLength];
        stream.Read(jsonBytes, 0, jsonBytes.Length);
        string json = System.Text.Encoding.UTF8.GetString(jsonBytes);
        try {
            return JsonConvert.DeserializeObject(json, type);
        } catch (Exception e) {
            Debug.LogError("json解析出错");
            Debug.Log(json);
            Debug.Log(e.Message);
        }
        return null;
    }

    /// <summary>
    /// Reads a ushort prefix that counts elements for numeric and bool arrays, but counts bytes for
    /// string arrays and JSON.
    /// </summary>
    private static object ReadArrayValue(MemoryStream stream, Type type) {
        stream.Read(bytes2, 0, 2);
        int length = BitConverter.ToUInt16(bytes2, 0);
        // A zero prefix gives null, not an empty array.
        if (length == 0) {
            return null;
        }
        int i = 0;
        if (type == TypeIntArr) {
            int[] intArr = new int[length];
            for (; i < length; i++) {
                stream.Read(bytes4, 0, 4);
                intArr[i] = BitConverter.ToInt32(bytes4, 0);
            }
            return intArr;
        } else if (type == TypeUintArr) {
            uint[] uIntArr = new uint[length];
            for (; i < length; i++) {
                stream.Read(bytes4, 0, 4);
                uIntArr[i] = BitConverter.ToUInt32(bytes4, 0);
            }
            return uIntArr;
        } else if (type == TypeStrArr) {
            // String arrays are stored as one comma-joined UTF-8 string. For example, prefix 5
            // with "a,b,c" gives ["a","b","c"], so elements cannot contain commas.
            byte[] byteArr = new byte[length];
            stream.Read(byteArr, 0, byteArr.Length);
            return System.Text.Encoding.UTF8.GetString(byteArr).Split(',');
        } else if (type == TypeBoolArr) {
            bool[] boolArr = new bool[length];
            for (; i < length; i++) {
                boolArr[i] = stream.ReadByte() > 0;
            }
            return boolArr;
        } else if (type == TypeShortArr) {
            short[] sArr = new short[length];
            for (; i < length; i++) {
                stream.Read(bytes2, 0, 2);
                sArr[i] = BitConverter.ToInt16(bytes2, 0);
            }
            return sArr;
        } else if (type == TypeUshortArr) {
            ushort[] uSArr = new ushort[length];
            for (; i < length; i++) {
                stream.Read(bytes2, 0, 2);
                uSArr[i] = BitConverter.ToUInt16(bytes2, 0);
            }
            return uSArr;
        } else if (type == TypeLongArr) {
            long[] longs = new long[length];
            for (; i < length; i++) {
                stream.Read(bytes8, 0, 8);
                longs[i] = BitConverter.ToInt64(bytes8, 0);
            }
            return longs;
        } else if (type == TypeUlongArr) {
            ulong[] uLongs = new ulong[length];
            for (; i < length; i++) {
                stream.Read(bytes8, 0, 8);
                uLongs[i] = BitConverter.ToUInt64(bytes8, 0);
            }
            return uLongs;
        } else if (type == TypeFloatArr) {
            float[] floats = new float[length];
            for (; i < length; i++) {
                stream.Read(bytes4, 0, 4);
                floats[i] = BitConverter.ToSingle(bytes4, 0);
            }
            return floats;
        } else if (type == TypeDoubleArr) {
            double[] doubles = new double[length];
            for (; i < length; i++) {
                stream.Read(bytes8, 0, 8);
                doubles[i] = BitConverter.ToDouble(bytes8, 0);
            }
            return doubles;
        }
        // Any other array type, including byte[], is read as a JSON string of the prefix's byte
        // length.
        byte[] bytes = new byte[length];
        stream.Read(bytes, 0, bytes.Length);
        string json = System.Text.Encoding.UTF8.GetString(bytes);
        try {
            return JsonConvert.DeserializeObject(json, type);
        } catch (Exception e) {
            Debug.Log("json解析出错");
            Debug.Log(json);
            Debug.Log(e.Message);
        }
        return null;
    }

    /// <summary>
    /// Parses both tables at startup. The returned lists are ignored here because the parse caches
    /// them.
    /// </summary>
    internal static void InitData() {
        GetAllDeviceSetting();
        GetAllGameSetting();
    }
    /// <summary>
    /// Stays null until InitFilter runs.
    /// </summary>
    public static GameSettingFilter GameSettingFilter {
        get;
        private set;
    }

    public static DeviceSettingFilter DeviceSettingFilter {
        get;
        private set;
    }

    internal static void InitFilter() {
        DeviceSettingFilter = new DeviceSettingFilter();
        GameSettingFilter = new GameSettingFilter();
    }

    public static List<GameSetting> GetAllGameSetting() {
        return GetLocalDataListByClass<GameSetting>("lo.GameSetting");
    }

    public static List<DeviceSetting> GetAllDeviceSetting() {
        return GetLocalDataListByClass<DeviceSetting>("lo.DeviceSetting");
    }

    /// <summary>
    /// Each enum member name is passed as the field name, so enum members must be spelled exactly
    /// like the record fields.
    /// </summary>
    public static GameSetting GetGameSettingByField(GameSettingField fieldName, object fieldValue) {
        return GetLocalDataByField<GameSetting>(fieldName.ToString(), fieldValue, "lo.GameSetting");
    }

    public static List<GameSetting> GetMultiGameSettingByField(GameSettingField fieldName, object fieldValue, int maxCount = int.MaxValue) {
        return GetMultiLocalDataByField<GameSetting>(fieldName.ToString(), fieldValue, "lo.GameSetting", maxCount);
    }
    /// <summary>
    /// GameSetting ids are looked up as boxed ints, so the id index finds them only if the stored
    /// id field is an int.
    /// </summary>
    public static GameSetting GetGameSettingById(int id) {
        return GetLocalDataById<GameSetting, int>(id, "lo.GameSetting");
    }

    public static DeviceSetting GetDeviceSettingByField(DeviceSettingField fieldName, object fieldValue) {
        return GetLocalDataByField<DeviceSetting>(fieldName.ToString(), fieldValue, "lo.DeviceSetting");
    }

    public static List<DeviceSetting> GetMultiDeviceSettingByField(DeviceSettingField fieldName, object fieldValue, int maxCount = int.MaxValue) {
        return GetMultiLocalDataByField<DeviceSetting>(fieldName.ToString(), fieldValue, "lo.DeviceSetting", maxCount);
    }
    /// <summary>
    /// DeviceSetting ids are looked up as strings. A hit needs the stored id field to be a string
    /// with the same value.
    /// </summary>
    public static DeviceSetting GetDeviceSettingById(string id) {
        return GetLocalDataById<DeviceSetting, string>(id, "lo.DeviceSetting");
    }

}
