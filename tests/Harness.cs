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

        /// <summary>Boots, stores a new character as the creation screen does, clicks Play and runs until the
        /// loading is over: a hosted single-player game with its spawned, controlled local player.</summary>
        public static global::Player HostGame(string name = "Hero", EPlayerClass cls = EPlayerClass.Knight)
        {
            Boot();
            AddCharacter(name, cls);
            Host.Player.Execute("click BtnPlay");
            return RunUntilIngame();
        }

        /// <summary>A character made on the creation screen by typed input (name, class), back on the choice screen.</summary>
        public static DBCharacter AddCharacter(string name, EPlayerClass cls = EPlayerClass.Knight)
        {
            foreach (string line in new[] { "click BtnCreate", "wait 45", "type InputName " + name, "click Toggle" + cls, "click ButtonNext", "click ButtonCreate", "wait 45" })
                Host.Player.RunFrames(Host.Player.Execute(line));
            return CharacterDatabase.Instance.getCharacter(CharacterDatabase.Instance.CharacterCount - 1);
        }

        /// <summary>Frames until the local player exists and the loading screen is gone (at most 2000).</summary>
        public static global::Player RunUntilIngame()
        {
            for (int i = 0; i < 2000 && (LoadingScreen.WaitForLoading || GameVars.Session.MyCharacter?.MyPlayer == null); i++)
                Host.Player.Frame();
            Host.Player.RunFrames(2);
            return GameVars.Session.MyCharacter?.MyPlayer;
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
