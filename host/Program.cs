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
            new Thread(() => {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            int waitFrames = 0;
            while (!PlayerLoopRunner.QuitRequested)
            {
                if (waitFrames > 0) waitFrames--;
                else if (lines.TryTake(out string line)) waitFrames = Player.Execute(line);
                else if (lines.IsCompleted && !interactive) break;
                Player.Frame();
                if (interactive || !lines.IsCompleted) Thread.Sleep((int)(PlayerLoopRunner.FrameTime * 1000));
            }
            Player.Shutdown();
            return 0;
        }
    }
}
