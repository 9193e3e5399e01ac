/*
 * Declares native motion-detection entry points in two libraries, one for radar and one for an
 * infrared camera. Each device, chosen by index, is opened with a callback, given a detection area
 * and closed. Detected points reach the callback as native coordinate pointers, while the second
 * struct holds points as managed Vector2 values.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class ExternalCall
{
    
    [DllImport("wunhe_radar")]
    public static extern int wh_kem_OpenRadarDetectMove(int radarIndex, pCallbackDetectedMoving pcallback);

    [DllImport("wunhe_radar")]
    public static extern int wh_kem_CloseRadarDetectMove(int radarIndex);

    /// <summary>
    /// Takes four corner points as x/y pairs plus an output width and height. The infrared camera
    /// call below has the same parameters.
    /// </summary>
    [DllImport("wunhe_radar")]
    public static extern int wh_kem_SetRadarDetectArg(int radarIndex, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int out_width, int out_height);

    [DllImport("wunhe_irdetect")]
    public static extern int wh_kem_OpenIrCamDetectMove(int cameraIndex, pCallbackDetectedMoving pcallback);

    [DllImport("wunhe_irdetect")]
    public static extern int wh_kem_CloseIrCamDetectMove(int cameraIndex);

    [DllImport("wunhe_irdetect")]
    public static extern int wh_kem_SetIrCamDetectArg(int cameraIndex, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int out_width, int out_height);

    public struct detectAreaPoints
    {
        public int devId;
        /// <summary>
        /// x and y are native pointers to coordinate arrays whose size is given by length.
        /// </summary>
        public IntPtr x;
        public IntPtr y;
        public int length;
    }

    public struct DetectAreaLocalPoints
    {
        public int devId;
        public Vector2[] points;
    }

    [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void pCallbackDetectedMoving(detectAreaPoints points);

}
