// The engine's part for the game: registers its scenes and resources, loads the first scene and runs frames.
// Usage: Example [master host:port] [data folder]. Typed lines: "p" pauses and resumes, "q" quits (as Ctrl+C), a number answers the age gate.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        private static readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();
        private static volatile bool _quit;
        private static bool _paused;
        private static bool _agePrompted;

        public static int Main(string[] args)
        {
            var master = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("QUANEREL_MASTER") ?? "127.0.0.1:5055";
            if (args.Length > 1)
            {
                EngineHost.DataPath = args[1];
            }
            Scenes.Register(master);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                _quit = true;
            };
            new Thread(ReadLines) { IsBackground = true }.Start();

            SceneManager.LoadScene("Intro");
            EngineHost.RunUntil(Forward, float.MaxValue);
            return 0;
        }

        private static void ReadLines()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                _lines.Enqueue(line.Trim());
            }
        }

        // runs before each frame: hands the player's commands to the game; while paused no frame runs
        private static bool Forward()
        {
            do
            {
                string line;
                while (_lines.TryDequeue(out line))
                {
                    if (line == "q")
                    {
                        _quit = true;
                    }
                    else if (line == "p")
                    {
                        _paused = !_paused;
                        EngineHost.Pause(_paused);
                        Console.WriteLine(_paused ? "Paused; type p to resume." : "Resumed.");
                    }
                    else
                    {
                        AnswerAgeGate(line);
                    }
                }
                if (_quit)
                {
                    EngineHost.Quit();
                    return true;
                }
                if (_paused)
                {
                    Thread.Sleep(100);
                }
            }
            while (_paused);
            if (!_agePrompted && AgeGate() != null && AgeGate().Visible)
            {
                _agePrompted = true;
                Console.WriteLine("Age gate: type your age and Enter.");
            }
            return false;
        }

        private static void AnswerAgeGate(string line)
        {
            int age;
            var gate = AgeGate();
            if (gate != null && gate.Visible && int.TryParse(line, out age))
            {
                gate.Age = age;
                gate.Accept();
            }
        }

        private static UnderageContext AgeGate()
        {
            var main = MainEntryPoint.Instance ? MainEntryPoint.Instance.RootContext.GetContext() as MainContext : null;
            return main == null ? null : main.ConnectionContext.Underage;
        }
    }
}
