// Stand-in for Windows' command shell (cmd.exe), built as cmd.exe for runs under Mono. It reads one
// command line from standard input, drops a trailing "&exit", splits the rest as cmd does (double
// quotes group, backslashes are plain characters), starts the program found on PATH (the bare name,
// then the name with ".exe"), waits for it and exits with its exit code.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace StubCmd
{
    static class Program
    {
        static int Main()
        {
            string line = Console.In.ReadLine() ?? "";
            line = Regex.Replace(line, @"\s*&\s*exit\s*$", "", RegexOptions.IgnoreCase);
            List<string> words = Split(line);
            if (words.Count == 0)
            {
                return 0;
            }

            string program = Find(words[0]);
            if (program == null)
            {
                Console.Error.WriteLine("'{0}' is not recognized as an internal or external command.", words[0]);
                return 9009;
            }

            using (Process process = new Process())
            {
                process.StartInfo.FileName = program;
                // Mono splits Arguments as a POSIX shell does, so each word is quoted for it.
                process.StartInfo.Arguments = string.Join(" ", words.Skip(1).Select(word => "\"" + Regex.Replace(word, "[\\\\\"$`]", "\\$0") + "\""));
                process.StartInfo.UseShellExecute = false;
                process.Start();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        static List<string> Split(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = null;
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    word = word ?? new StringBuilder();
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (word != null)
                    {
                        words.Add(word.ToString());
                        word = null;
                    }
                }
                else
                {
                    word = (word ?? new StringBuilder()).Append(c);
                }
            }
            if (word != null)
            {
                words.Add(word.ToString());
            }
            return words;
        }

        static string Find(string name)
        {
            if (name.Contains("/") || name.Contains("\\"))
            {
                return File.Exists(name) ? name : null;
            }
            foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
            {
                foreach (string candidate in new[] { name, name + ".exe" })
                {
                    string path = Path.Combine(dir, candidate);
                    if (dir.Length > 0 && File.Exists(path))
                    {
                        return path;
                    }
                }
            }
            return null;
        }
    }
}
