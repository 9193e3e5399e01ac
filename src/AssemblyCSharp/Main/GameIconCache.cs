/*
 * Loads game cover images from the game resource folder and keeps each decoded texture in a static
 * dictionary keyed by game id. GetIcon checks that cache first, then reads "<id>.jpg" under
 * GameResPath, which uses the folder from the serial port config or falls back to a fixed drive
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class FileItem
{
    public string relativePath;
    public long size;
}

public class GameIconCache
{
    /// <summary>
    /// Lives for the whole process and is never trimmed, so each loaded icon stays in memory after
    /// its first request.
    /// </summary>
    static Dictionary<int, Texture2D> IconDict = new Dictionary<int, Texture2D>();

    static public string GameResPath
    {
        get
        {
            PortConfig portConfig = CommonModel.getInstance().ReadSerialPortConfig();
            if (string.IsNullOrEmpty(portConfig.GameRes))
            {
                return "D:/GameRes";
            }
            else
            {
                return portConfig.GameRes;
            }
        }
    }

    static public Texture2D GetIcon(int gameId)
    {
        if (IconDict.ContainsKey(gameId))
        {
            return IconDict[gameId];
        }
        string iconPath = System.IO.Path.Combine(GameResPath, $"{gameId}.jpg");
        if (System.IO.File.Exists(iconPath))
        {
            try
            {
                FileStream fileStream = new FileStream(iconPath, FileMode.Open, FileAccess.Read);
                fileStream.Seek(0, SeekOrigin.Begin);
                byte[] bytes = new byte[fileStream.Length];
                fileStream.Read(bytes, 0, bytes.Length);
                fileStream.Close();
                fileStream.Dispose();

                // LoadImage replaces the initial 384x216 size with the decoded image's own
                // dimensions.
                Texture2D texture = new Texture2D(384, 216);
                texture.LoadImage(bytes);
                IconDict[gameId] = texture;
                return texture;
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message + "\n" + ex.StackTrace);
            }
        }
        // A missing or unreadable file yields null and nothing is cached, so later calls try the
        // disk again.
        return null;
    }
}
