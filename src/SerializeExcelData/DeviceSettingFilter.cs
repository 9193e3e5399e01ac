/// <summary>
/// 设备设置(lo.DeviceSetting)
/// </summary>
public class DeviceSettingFilter : LocalDataFilter<lo.DeviceSetting> {
}
