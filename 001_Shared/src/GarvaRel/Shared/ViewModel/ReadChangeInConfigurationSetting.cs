namespace GarvaRel.Shared.ViewModel
{
    // One queued "configuration changed" prompt; RequestType names which one.
    public class ReadChangeInConfigurationSetting
    {
        /// <summary>
        /// Any string is accepted; nothing here checks the value.
        /// </summary>
        public string RequestType { get; set; }
    }
}
