/*
 * Serial-port input callbacks: key codes for click, key up and key down, and a SerialPortCommand
 * for once-clicks and interval key-downs.
 */
using common;
using cnComm;
using UnityEngine;

namespace module.serialport
{
    public delegate void OnSerialPortClickHandler(int keycode);
    public delegate void OnSerialPortOnceClickHandler(SerialPortCommand command);
    public delegate void OnSerialPortKeyUpHandler(int keycode);
    public delegate void OnSerialPortKeyDownHandler(int keycode);
    public delegate void OnSerialPortIntervalKeyDownHandler(SerialPortCommand command);
}
