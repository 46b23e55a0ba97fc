using HarmonyLib;
using ModHelper;
using valheim_mod;
using Xunit;

public class ModStartTests
{
    [Fact]
    public void StartLoadsDataPatchesAndConnectsToThePortOfItsFolder()
    {
        ModWorld.Start();
        Assert.Equal(ModWorld.Folder, UtilitySettings.BaseFolder);
        Assert.Contains(Harmony.GetAllPatchedMethods(), m => m.Name == "RPC_Damage");
        Assert.True(InteractiveMod.console.IsValidCommandLine("give_item Wood 2"));
        // Registered: its own check rejects an unknown item (a line of no mod command is valid).
        Assert.False(InteractiveMod.console.IsValidCommandLine("give_item NoSuchItem 2"));
        Assert.Equal(1, ModWorld.Sessions.Count);
    }
}
