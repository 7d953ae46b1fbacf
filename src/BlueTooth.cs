using Zenlarel;

/// <summary>
/// Receives the BLE board's native messages (sent to the GameMain object, where the modules live),
/// keeps IOSToUnity's flags in step with them and passes each on to Lua listeners under its name.
/// </summary>
public class BlueTooth : Module
{
    public void OnBleStarted(string info)
    {
        IOSToUnity.running = true;
        Notify("OnBleStarted", info);
    }

    public void OnScanStarted(string info)
    {
        IOSToUnity.scaning = true;
        Notify("OnScanStarted", info);
    }

    public void OnConnected(string name)
    {
        IOSToUnity.connected = true;
        IOSToUnity.connecting = false;
        Notify("OnConnected", name);
    }

    public void OnDisconnected(string info)
    {
        IOSToUnity.connected = false;
        IOSToUnity.connecting = false;
        Notify("OnDisconnected", info);
    }

    public void OnBattery(string level)
    {
        Notify("OnBattery", level);
    }
}
