using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts;
using Assets.Scripts.Managers;
using Assets.Scripts.Tools;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Plays typed commands through the same method as the program, on a save folder of its own.
    /// The scene stays after the commands, so a test can read it or run more frames.
    /// </summary>
    internal static class GameRun
    {
        public const int TutorialPassed = (int)TutorialStage.Passed;

        /// <summary>
        /// A fresh save folder, with the tutorial stage and the saved progress given.
        /// </summary>
        public static string NewFolder(int tutorialStage = 0, Action<ProgressData> progress = null)
        {
            string folder = Directory.CreateTempSubdirectory("ballgame").FullName;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folder);
            if (tutorialStage != 0)
                PlayerPrefs.SetInt("TutorialStage", tutorialStage);
            if (progress != null)
            {
                var data = new ProgressData();
                progress(data);
                StateSerializer.SaveData(data, ProgressManager.SaveFileName);
            }
            return folder;
        }

        public static string PlayIn(string folder, params string[] commands)
        {
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folder);
            UnityEngine.Random.InitState(7);
            var output = new StringWriter();
            Program.Play(new StringReader(string.Join("\n", commands)), output, false);
            return output.ToString();
        }

        public static string Play(params string[] commands) => PlayIn(NewFolder(), commands);

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                PlayerLoop.RunFrame();
        }

        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        /// <summary>
        /// Reads a private field of the game's scripts.
        /// </summary>
        public static T Get<T>(object target, string field) => (T)Member(target.GetType(), field).GetValue(target);

        /// <summary>
        /// Calls a private method of the game's scripts, as the engine would send a message.
        /// </summary>
        public static void Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        private static FieldInfo Member(Type type, string field) =>
            type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) ?? Member(type.BaseType, field);

        /// <summary>
        /// The last screen that a show command printed.
        /// </summary>
        public static string LastScreen(string output) => output.Substring(output.LastIndexOf("timerText:", StringComparison.Ordinal));

        public static int Count(string text, string part) => text.Split('\n').Count(x => x.Contains(part));
    }
}
