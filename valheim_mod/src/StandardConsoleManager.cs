/*
 * Runs game console commands one per Update call from a queue, or at once through
 * InstantlyRunCommand. It types the command into the console's input field, triggers it through
 * GameProxy and empties the field again. ReinitMod replaces the instance, which discards pending
 * commands. Each command is dequeued before it runs, so one that throws is logged and not retried.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod
{
    public class StandardConsoleManager
    {
        public static StandardConsoleManager instance = new StandardConsoleManager();

        private readonly Queue<string> commands = new Queue<string>();

        public void AddCommandToQueue(string command)
        {
            commands.Enqueue(command);
        }

        public void InstantlyRunCommand(string command)
        {
            try
            {
                // Uses the game console's own input field, so the console instance and its input
                // must exist. Otherwise the call throws and the error is logged.
                Console.instance.m_input.text = command;
                LoggerFactory.Logger.Log($"trigger standard command {command}");
                GameProxy.TriggerConsoleInputText();
                Console.instance.m_input.text = string.Empty;
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"InstantlyRunCommand error: {e}");
            }
        }

        public void Update()
        {
            try
            {
                if (commands.Count <= 0)
                    return;

                InstantlyRunCommand(commands.Dequeue());
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"StandardConsoleManager error: {e}");
            }
        }
    }
}
