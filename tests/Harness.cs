// Starts the game as host/ does, in a fresh data folder, and runs its frames.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class Harness
    {
        public static readonly Assembly Game = typeof(StartupScript).Assembly;

        /// <summary>A new run of the program: nothing left of the last one, an empty data folder.</summary>
        public static GameObject Boot(int frames = 10)
        {
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
            BoltNetwork.Reset();
            PlayerLoopRunner.Reset();
            GameObject startup = Host.Player.Boot();
            Host.Player.RunFrames(frames);
            return startup;
        }

        /// <summary>A static field of the type or of the nearest base class that declares it.</summary>
        public static object StaticField(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null) return field.GetValue(null);
            }
            throw new MissingFieldException(name);
        }
    }
}
