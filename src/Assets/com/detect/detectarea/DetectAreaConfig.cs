/*
 * Serializable detection-area settings: a scan rectangle that defaults to 0 to 1 on both axes, an
 * endpoint, a screen offset and limits for merging nearby points.
 */
using UnityEngine;

[System.Serializable]
public class DetectAreaConfig
{
    public float scan_rect_left;
    public float scan_rect_right = 1;
    public float scan_rect_top;
    public float scan_rect_bottom = 1;

    public string ip = "";
    public int port = 3;

    public int screen_offset_x = 0;
    public int screen_offset_y = 0;

    public int combine_closing_points_max = 10;
    public int combine_distance = 5;
}
