// Starts the game as host/ does, in a fresh data folder, and runs its frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            ResetStatics();
            UnityEngine.Random.InitState(20261213); // the same rolls each run, so a test does not depend on the clock
            GameObject startup = Host.Player.Boot();
            Host.Player.RunFrames(frames);
            return startup;
        }

        // The game's static fields as a fresh process has them (also those of the generic bases its classes close, e.g.
        // BaseManager<T>): their values when this assembly loads, before any test; an object an initialiser made (an empty
        // collection) is made anew; arrays and classes with readonly statics are constant tables and are left.
        static readonly List<(FieldInfo field, object value)> s_fresh = new List<(FieldInfo, object)>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RecordStatics()
        {
            var types = new HashSet<Type>();
            foreach (Type type in Game.GetTypes())
                for (Type t = type; t != null && t.Assembly == Game; t = t.BaseType)
                    if (!t.ContainsGenericParameters && !t.FullName.Contains('<')) types.Add(t);
            foreach (Type t in types)
            {
                FieldInfo[] fields = t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (fields.Any(f => f.IsInitOnly)) continue;
                foreach (FieldInfo f in fields)
                    if (!f.IsLiteral && !f.FieldType.IsArray) s_fresh.Add((f, f.GetValue(null)));
            }
        }

        static void ResetStatics()
        {
            foreach (var (field, value) in s_fresh)
                field.SetValue(null, value == null || value is string || value.GetType().IsValueType ? value : Activator.CreateInstance(value.GetType()));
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

        /// <summary>Carries out typed lines as host/ feeds them, each followed by the frames it asks for.</summary>
        public static void Typed(params string[] lines)
        {
            foreach (string line in lines) Host.Player.RunFrames(Host.Player.Execute(line));
        }

        /// <summary>What the program logs while run runs.</summary>
        public static string Logged(Action run)
        {
            var log = new StringWriter(); TextWriter console = Console.Out; Console.SetOut(log);
            try { run(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        /// <summary>A character made on the creation screen by typed input (name, class), back on the choice screen.</summary>
        public static DBCharacter AddCharacter(string name, EPlayerClass cls = EPlayerClass.Knight)
        {
            Typed("click BtnCreate", "wait 45", "type InputName " + name, "click Toggle" + cls, "click ButtonNext", "click ButtonCreate", "wait 45");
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
