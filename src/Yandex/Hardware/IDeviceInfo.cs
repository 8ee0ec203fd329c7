namespace Yandex.Hardware
{
    /// <summary>
    /// The device values sent with the startup request.
    /// </summary>
    public interface IDeviceInfo
    {
        string GetDeviceManufacturer();
        string GetDeviceName();
        string OSVersion { get; }
        int ScreenPixelWidth { get; }
        int ScreenPixelHeight { get; }
        int ScaleFactor { get; }
    }
}
