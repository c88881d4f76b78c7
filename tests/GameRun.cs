using System;
using System.IO;
using Assets.Scripts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Plays typed commands through the same method as the program, on a save folder of its own.
    /// </summary>
    internal static class GameRun
    {
        public static string NewFolder() => Directory.CreateTempSubdirectory("ballgame").FullName;

        public static string PlayIn(string folder, params string[] commands)
        {
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folder);
            UnityEngine.Random.InitState(7);
            var output = new StringWriter();
            Program.Play(new StringReader(string.Join("\n", commands)), output, false);
            return output.ToString();
        }

        public static string Play(params string[] commands) => PlayIn(NewFolder(), commands);
    }
}
