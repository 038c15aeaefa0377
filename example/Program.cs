// The engine's part for the game: registers its scenes and resources, loads the first scene and runs frames, printing the game's log.
// Usage: Example <master host:port> [data folder]. Typed lines: "p" pauses and resumes, "q" quits (as Ctrl+C); other lines answer
// the age gate or dialog on screen, as its buttons would.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Lines the reader thread enqueues and the main thread drains in Prompt, hence a
        /// concurrent queue.
        /// </summary>
        private static readonly ConcurrentQueue<string> _answers = new ConcurrentQueue<string>();
        /// <summary>
        /// Written by the reader thread and the Ctrl+C handler, and read on the main thread before
        /// each frame.
        /// </summary>
        private static volatile bool _quit;
        /// <summary>
        /// Count of "p" lines since the main thread last looked, changed only through Interlocked.
        /// </summary>
        private static int _pauseToggles;
        private static bool _paused;
        /// <summary>
        /// Text of the prompt last printed, or null when none is on screen.
        /// </summary>
        private static string _prompt;
        /// <summary>
        /// Whether the current prompt has already taken an accepted answer.
        /// </summary>
        private static bool _answered;

        public static int Main(string[] args)
        {
            // A command-line argument wins over the environment setting.
            var master = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("QUANEREL_MASTER");
            if (string.IsNullOrEmpty(master))
            {
                Console.WriteLine("Usage: Example <master server host:port> [data folder] (or the setting QUANEREL_MASTER)");
                return 1;
            }
            if (args.Length > 1)
            {
                EngineHost.DataPath = args[1];
            }
            Scenes.Register(master);
            Console.CancelKeyPress += (s, e) =>
            {
                // Cancelling keeps the process alive, so quitting goes through EngineHost.Quit in
                // Forward.
                e.Cancel = true;
                _quit = true;
            };
            // A background thread, so a ReadLine still blocked does not keep the process alive.
            new Thread(ReadLines) { IsBackground = true }.Start();

            SceneManager.LoadScene("Intro");
            EngineHost.RunUntil(Forward, float.MaxValue);
            return 0;
        }

        private static void ReadLines()
        {
            string line;
            // At end of input the loop ends, after which only Ctrl+C can quit.
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "q")
                {
                    _quit = true;
                }
                else if (line == "p")
                {
                    // Only counted here, so _paused is read and flipped only on the main thread.
                    Interlocked.Increment(ref _pauseToggles);
                }
                else
                {
                    _answers.Enqueue(line);
                }
            }
        }

        // runs before each frame on the main thread: quit, pause (no frame runs while paused) and the player's answers
        private static bool Forward()
        {
            do
            {
                if (_quit)
                {
                    EngineHost.Quit();
                    return true;
                }
                // Takes and resets the count atomically, and only its parity matters: three
                // presses toggle once, two cancel out.
                if (Interlocked.Exchange(ref _pauseToggles, 0) % 2 == 1)
                {
                    _paused = !_paused;
                    EngineHost.Pause(_paused);
                    Console.WriteLine(_paused ? "Paused; type p to resume." : "Resumed.");
                }
                if (_paused)
                {
                    // While paused, polls every 100 ms for quit or another toggle, with no frame
                    // running.
                    Thread.Sleep(100);
                }
            }
            while (_paused);

            // A missing or destroyed instance, or a root context that is not a MainContext, gives
            // null and so no prompt.
            var main = MainEntryPoint.Instance ? MainEntryPoint.Instance.RootContext.GetContext() as MainContext : null;
            if (main == null)
            {
                return false;
            }
            var underage = main.ConnectionContext.Underage;
            var dialog = main.ConnectionContext.DialogPopup;
            // The age gate takes priority when both it and the dialog are visible.
            if (underage.Visible)
            {
                Prompt("Age gate: type your age.", line =>
                {
                    int age;
                    if (!int.TryParse(line, out age))
                    {
                        // A non-number leaves the prompt unanswered, so the next typed line is
                        // tried.
                        return false;
                    }
                    underage.Age = age;
                    underage.Accept();
                    return true;
                });
            }
            else if (dialog.Visible)
            {
                Prompt(dialog.Title + ": " + dialog.Description + "  [1] " + dialog.FirstOptionText
                    + (dialog.SingleButtonVisible ? "" : "  [2] " + dialog.SecondOptionText), line =>
                {
                    if (line == "1")
                    {
                        dialog.FirstOptionClick();
                    }
                    else if (line == "2" && !dialog.SingleButtonVisible)
                    {
                        dialog.SecondOptionClick();
                    }
                    // True only for a button that exists, so "2" on a single-button dialog is
                    // ignored and waits for another line.
                    return line == "1" || line == "2" && !dialog.SingleButtonVisible;
                });
            }
            else
            {
                // Clearing the text makes the same prompt print again and accept a new answer if
                // it reappears.
                _prompt = null;
            }
            return false;
        }

        // shows the prompt once and hands it the first typed answer; an answered prompt takes no more
        private static void Prompt(string text, Func<string, bool> answer)
        {
            // The same text on later frames is printed once, while a new text resets the answered
            // state.
            if (text != _prompt)
            {
                _prompt = text;
                _answered = false;
                Console.WriteLine(text);
            }
            string line;
            // At most one line is taken per frame, and lines typed while no prompt is shown wait
            // in the queue for the next one.
            if (!_answered && _answers.TryDequeue(out line))
            {
                _answered = answer(line);
            }
        }
    }
}
