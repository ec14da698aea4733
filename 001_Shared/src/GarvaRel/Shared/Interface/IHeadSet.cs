namespace GarvaRel.Shared.Interface
{
    /// <summary>
    /// Read-only audio output state; wired and Bluetooth headsets are reported separately.
    /// </summary>
    public interface IHeadSet
    {
        //Checks if headset is connected or not
        bool IsHeadSetConnected { get; }
        //checks if there is any wired headset connected
        bool IsWiredHeadSetConnected { get; }
        //checks if there is any bluetooth headset connected
        bool IsBTHeadSetConnected { get; }
        //Retrieves the volume set for the given Alert Channel(music channel)
        float AlertChannelVolume { get; }
    }
}
