namespace ModHelperUnity.Interfaces
{
    /// <summary>
    /// Both paths are file names with defaults, so callers can reload without arguments.
    /// </summary>
    public interface IComponentReloadResource
    {
        //force reloads all sources from launcher mods folder
        void ReloadResource(string imagePath = "notify_background.data",
            string settingsPath = "notify_settings.data");
    }
}
