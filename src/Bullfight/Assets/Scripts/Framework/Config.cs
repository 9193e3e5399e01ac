/*
 * Builds file locations for game settings, play configuration and the pay-coin log folder, each
 * inside the bullfight folder under the user's application data directory. The paths are
 * recomputed on every property read.
 */
using System;
using System.IO;

public class Config
{
    public const string GAME_SETTING_FILE_NAME = "config_setting.json";
    public const string PLAY_CONFIG_FILE_NAME = "config_play.json";

    public static readonly string APP_FOLDER = "bullfight";
    public static readonly string PORT_CONFIG_JSON_FILE_NAME = "port.json";

    public static string GAME_SETTING_PATH
    {
        get
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), APP_FOLDER, GAME_SETTING_FILE_NAME);
        }
    }

    public static string PLAY_CONFIG_PATH
    {
        get
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), APP_FOLDER, PLAY_CONFIG_FILE_NAME);
        }
    }

    public static string PAY_COIN_LOG_PATH
    {
        get
        {
            // Points at a directory named log, not a file.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), APP_FOLDER, "log");
        }

    }
}
