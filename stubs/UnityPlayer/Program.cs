// Stand-in for the Unity player (the host program): it builds the startup scene's root object
// "GameMain" with the script of that name, as the scene binds it, and runs frames until
// Application.Quit or a limit given on the command line.
//
//   --frames N              stop after N frames
//   --seconds S             stop after S seconds
//   --persistent-data DIR   Application.persistentDataPath
//   --platform NAME         Application.platform (WindowsEditor, Android, IPhonePlayer, ...)
//   --microphone FILE       the WAV file the microphone hears
//
// Keys typed on a terminal (Escape, Enter, the arrows) reach Input.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityPlayer
{
    public static class Program
    {
        static readonly Dictionary<ConsoleKey, KeyCode> s_Keys = new Dictionary<ConsoleKey, KeyCode>
        {
            { ConsoleKey.Escape, KeyCode.Escape }, { ConsoleKey.Enter, KeyCode.Return },
            { ConsoleKey.UpArrow, KeyCode.UpArrow }, { ConsoleKey.DownArrow, KeyCode.DownArrow },
            { ConsoleKey.LeftArrow, KeyCode.LeftArrow }, { ConsoleKey.RightArrow, KeyCode.RightArrow },
        };

        public static int Main(string[] args)
        {
            int frames = 0;
            float seconds = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--frames": frames = int.Parse(value); break;
                    case "--seconds": seconds = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "--persistent-data": Application.persistentDataPath = value; break;
                    case "--platform": Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), value); break;
                    case "--microphone": Microphone.file = value; break;
                    default: Console.Error.WriteLine("Unknown option " + args[i]); return 2;
                }
            }

            Type main = typeof(Program).Assembly.GetType("GameMain");
            if (main == null)
            {
                Console.Error.WriteLine("The startup scene's script GameMain is missing from the build.");
                return 1;
            }
            SceneManager.Activate("Main");
            new GameObject("GameMain").AddComponent(main);
            int run = EngineLoop.Run(frames, seconds, ReadKeys);
            Console.WriteLine("Player stopped after {0} frames.", run);
            return 0;
        }

        static void ReadKeys()
        {
            if (Console.IsInputRedirected) return;
            while (Console.KeyAvailable)
            {
                KeyCode key;
                if (s_Keys.TryGetValue(Console.ReadKey(true).Key, out key)) Input.PressKey(key);
            }
        }
    }
}
