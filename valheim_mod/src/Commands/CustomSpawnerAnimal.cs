using System.Collections.Generic;
using System.Linq;
using ModHelper.Interfaces;

namespace valheim_mod.Commands
{
    /// <summary>
    /// Command "custom_spawn_animal": spawns the animals of SummonController's list the way
    /// custom_spawn spawns enemies, with the same arguments and spawn package.
    /// </summary>
    public class CustomSpawnerAnimal : CustomSpawner, IConsoleCommandWithData
    {
        public new string Id => "custom_spawn_animal";

        public new bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsValidString(args?.GetEnumerator(),
                       name => SummonController.instance.animalList.Contains(name), false)
                   && IsValidSpawnCommandArgs(args);
        }
    }
}
