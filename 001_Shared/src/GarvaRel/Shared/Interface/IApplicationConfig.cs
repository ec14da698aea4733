/*
 * Looks up a string application configuration value by its key.
 */
namespace GarvaRel.Shared.Interface
{
    public interface IApplicationConfig
    {
        string GetAppConfigValue(string key);
    }
}
