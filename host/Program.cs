// The engine player's part: builds the first scene, runs the frame loop and feeds typed input.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Player.Boot();
            var lines = new BlockingCollection<string>();
            bool interactive = !Console.IsInputRedirected;
            bool inputEnded = false;
            new Thread(() => {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
                inputEnded = true;
            }) { IsBackground = true }.Start();

            int waitFrames = 0;
            while (!PlayerLoopRunner.QuitRequested)
            {
                if (waitFrames > 0) waitFrames--;
                else if (lines.TryTake(out string line)) waitFrames = Player.Execute(line);
                else if (lines.IsCompleted && !interactive) break;
                Player.Frame();
                // Frames keep real time while input may still come; once it has all been read they run at once.
                if (interactive || !Volatile.Read(ref inputEnded)) Thread.Sleep((int)(PlayerLoopRunner.FrameTime * 1000));
            }
            Player.Shutdown();
            return 0;
        }
    }
}
