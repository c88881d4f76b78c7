/*
 * Turns typed commands into play. Play sends Console output to the given writer, builds the scene
 * and runs half a second of frames, then hands each input line, trimmed and split on spaces, to
 * Execute. It stops when PlayerLoop reports a quit or the input runs out. Execute picks a command
 * by its first word and its word count, presses a button, the screen centre or a key, and then
 * runs frames so the game can react. The pause state set by pause and resume is read by RunFrames,
 * and Show prints what the player could see, labelled by ball panel.
 */
using Assets.Scripts.Balls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts
{
    /// <summary>
    /// The host: builds the scene, then runs frames as the player's typed commands say.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Frames run at start, so that the game is up before the first command.
        /// </summary>
        private const float StartSeconds = 0.5f;

        private readonly Scene scene;
        private readonly TextWriter output;
        /// <summary>
        /// When true, RunFrames sleeps so that frames keep to the wall clock; when false, frames
        /// run back to back as fast as they can.
        /// </summary>
        private readonly bool paced;
        /// <summary>
        /// Set by pause and resume. While true, RunFrames still counts out the frames, and waits
        /// them out if paced, but runs none of them.
        /// </summary>
        private bool paused;

        private Program(TextWriter output, bool paced)
        {
            this.output = output;
            this.paced = paced;
            scene = Scene.Build();
            RunFrames(StartSeconds);
        }

        public static void Main()
        {
            Play(Console.In, Console.Out, true);
        }

        /// <summary>
        /// Starts the game and plays the commands, one a line, until quit or the end of input.
        /// Everything the game writes goes to the output. Paced runs keep frames to real time.
        /// </summary>
        public static void Play(TextReader input, TextWriter output, bool paced)
        {
            // The console writer is swapped for output so that whatever the game writes through
            // Console lands there too, and the finally block puts it back even when a command
            // throws.
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                var program = new Program(output, paced);
                string line;
                // QuitRequested is checked before ReadLine, so once the game quits no further line
                // is taken from the input; a blank line reaches Execute as an empty array and does
                // nothing.
                while (!PlayerLoop.QuitRequested && (line = input.ReadLine()) != null)
                    program.Execute(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        private void Execute(string[] words)
        {
            if (words.Length == 0)
                return;
            // The last word is parsed for every command with the invariant culture, so a dot is
            // the decimal mark on any system: for "hold 2 1.5", seconds is 1.5. It also parses for
            // "buy 3", which simply ignores it.
            bool timed = float.TryParse(words[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds);
            switch (words[0])
            {
                // Each guard checks the word count, and for wait and hold that the last word is a
                // number; a command that fails its guard falls to default, so "wait soon" is
                // reported as unknown.
                case "wait" when words.Length == 2 && timed:
                    RunFrames(seconds);
                    break;
                case "tap" when words.Length == 1:
                    // RunFrames(0) still runs one frame, which gives the game a frame to see the
                    // press.
                    Input.PressMouse(new Vector3(Screen.width / 2f, Screen.height / 2f));
                    RunFrames(0);
                    break;
                case "buy" when words.Length == 2:
                    Press(Panel(scene.BallManager.Balls, words[1]), 0);
                    break;
                case "hold" when words.Length == 3 && timed:
                    // The press lasts that many seconds of frames rather than one, so code that
                    // reacts to a button being held has time to act.
                    Press(Panel(scene.BallManager.Balls, words[1]), seconds);
                    break;
                case "prestige" when words.Length == 2:
                    Press(Panel(scene.BallManager.BallsPrestige, words[1]), 0);
                    break;
                // Both words share one branch; only "yes" passes true.
                case "yes" when words.Length == 1:
                case "no" when words.Length == 1:
                    Answer(words[0] == "yes");
                    break;
                case "collect" when words.Length == 1:
                    Press(scene.CollectButton, 0);
                    break;
                case "claim5" when words.Length == 1:
                    Press(scene.ClaimX5Button, 0);
                    break;
                case "offline" when words.Length == 1:
                    Press(scene.OfflineClaimButton, 0);
                    break;
                case "audio" when words.Length == 1:
                    Press(scene.AudioButton, 0);
                    break;
                case "vibration" when words.Length == 1:
                    Press(scene.VibrationButton, 0);
                    break;
                case "escape" when words.Length == 1:
                    Input.PressKey(KeyCode.Escape);
                    RunFrames(0);
                    break;
                case "pause" when words.Length == 1:
                    paused = true;
                    // The pause message goes to every object, and the flag keeps RunFrames from
                    // running frames until resume sends false.
                    PlayerLoop.SendMessageToAll("OnApplicationPause", true);
                    break;
                case "resume" when words.Length == 1:
                    paused = false;
                    PlayerLoop.SendMessageToAll("OnApplicationPause", false);
                    break;
                case "show" when words.Length == 1:
                    Show();
                    break;
                case "quit" when words.Length == 1:
                    Application.Quit();
                    break;
                default:
                    output.WriteLine("Unknown command: " + string.Join(" ", words));
                    break;
            }
        }

        /// <summary>
        /// Maps a typed index to that panel's buy button. A word that is not an integer or lies
        /// outside the list prints the valid range and gives null, so the caller's Press does
        /// nothing: with eight panels, "buy 9" prints "balls are 0 to 7".
        /// </summary>
        private Button Panel(List<BallPanel> panels, string number)
        {
            if (int.TryParse(number, out int index) && index >= 0 && index < panels.Count)
                return panels[index].BuyButton;
            output.WriteLine($"No ball {number}: balls are 0 to {panels.Count - 1}.");
            return null;
        }

        /// <summary>
        /// Pointer down, the frames of the press (at least one), pointer up, click.
        /// </summary>
        private void Press(Button button, float seconds)
        {
            // A null button, from a bad panel index, skips the press and runs no frames.
            if (button != null)
                EventSystem.current.Press(button.gameObject, () => RunFrames(seconds));
        }

        private void Answer(bool yes)
        {
            // The exit dialog is asked first, so when it and the prestige popup are both up, the
            // answer goes to the dialog; on the popup, no presses its Not Yet button.
            if (scene.ExitDialog.IsShowing)
                scene.ExitDialog.Answer(yes);
            else if (scene.PrestigePopup.activeSelf)
                Press(yes ? scene.PrestigeButton : scene.NotYetButton, 0);
            else
                output.WriteLine("Nothing to answer.");
        }

        /// <summary>
        /// Runs the frames of that many seconds, at least one; none while the app is in the
        /// background, where only the time passes.
        /// </summary>
        private void RunFrames(float seconds)
        {
            // Seconds become a rounded frame count of at least one: with a frame length of 0.02 s,
            // 0.5 s gives 25 frames and 0 gives 1.
            int frames = Math.Max(1, (int)Math.Round(seconds / Time.FrameLength));
            Stopwatch clock = Stopwatch.StartNew();
            for (int i = 0; i < frames && !PlayerLoop.QuitRequested; i++)
            {
                if (!paused)
                    PlayerLoop.RunFrame();
                // ahead is how many milliseconds frame i+1 finished early against the clock: at
                // 0.02 s a frame, index 4 is due at 100 ms, so at 60 ms elapsed it sleeps 40. A
                // run that falls behind gets no sleep and skips no frames, so it catches up by
                // running late frames back to back.
                int ahead = (int)((i + 1) * Time.FrameLength * 1000 - clock.ElapsedMilliseconds);
                if (paced && ahead > 0)
                    System.Threading.Thread.Sleep(ahead);
            }
        }

        /// <summary>
        /// Prints each shown text and whether each shown button is live. Lines inside a ball panel
        /// start with the ball's name; a text made by the scripts goes by its container's name.
        /// </summary>
        private void Show()
        {
            // Maps each panel root to the prefix its lines get, so texts and buttons deep inside
            // different panels can be told apart.
            var panels = new Dictionary<GameObject, string>();
            for (int i = 0; i < scene.BallManager.Balls.Count; i++)
                panels[scene.BallManager.Balls[i].gameObject] = "Ball " + i + " ";
            for (int i = 0; i < scene.BallManager.BallsPrestige.Count; i++)
                panels[scene.BallManager.BallsPrestige[i].gameObject] = "Prestige " + i + " ";
            // Walks every root's whole hierarchy and keeps only objects active in the hierarchy,
            // so anything under an inactive parent is left out.
            foreach (GameObject gameObject in PlayerLoop.RootObjects.SelectMany(x => x.Hierarchy()).Where(x => x.activeInHierarchy))
            {
                List<Transform> lineage = new List<Transform>();
                for (Transform t = gameObject.transform; t != null; t = t.parent)
                    lineage.Add(t);
                // An object is also left out when it or any ancestor has a CanvasGroup at zero
                // alpha, as the level-passed group starts.
                if (lineage.Any(t => t.GetComponent<CanvasGroup>()?.alpha == 0))
                    continue;
                // The prefix is that of the nearest enclosing panel, and when there is none, the
                // null adds nothing to the string; objects still carrying the default name take
                // their parent's name instead.
                string label = lineage.Select(t => panels.GetValueOrDefault(t.gameObject)).FirstOrDefault(x => x != null)
                    + (gameObject.name == "New Game Object" ? gameObject.transform.parent.name : gameObject.name);
                // Graphics at zero alpha are skipped; only Text and TMP_Text carry text, so images
                // and empty texts print nothing.
                foreach (Graphic graphic in gameObject.GetComponents<Graphic>().Where(x => x.color.a > 0))
                {
                    string text = (graphic as Text)?.text ?? (graphic as TMP_Text)?.text;
                    if (!string.IsNullOrEmpty(text))
                        output.WriteLine(label + ": " + text);
                }
                // Every button on a listed object prints whether it is interactable, even if its
                // own graphics were skipped.
                foreach (Button button in gameObject.GetComponents<Button>())
                    output.WriteLine(label + " button: " + (button.interactable ? "live" : "off"));
            }
        }
    }
}
