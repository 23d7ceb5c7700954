using System;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The start: what the Unity player did. It builds the scene, starts it and runs the frame loop,
    /// reading typed commands, until quit. With --headset MODEL a headset of that model is
    /// connected.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var headset = Array.IndexOf(args, "--headset");
            if (headset >= 0 && headset + 1 >= args.Length)
            {
                Console.Error.WriteLine("usage: Player [--headset MODEL]");
                return 2;
            }

            Application.version = typeof(Program).Assembly.GetName().Version.ToString(3);
            if (headset >= 0) Valve.VR.Headset.Connect(args[headset + 1]);

            Scene.Start();
            EngineLoop.Run(Console.In);
            return 0;
        }
    }
}
