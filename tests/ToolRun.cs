using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// A temporary folder for one run of a console tool under mono: a Mono registry store
    /// (MONO_REGISTRY_PATH, a folder per key with lower-case names and a values.xml in each),
    /// scripts that stand in for uninstallers, and the stubs/ folder first on PATH.
    /// </summary>
    internal sealed class ToolRun : IDisposable
    {
        public ToolRun()
        {
            this.Root = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Root);
        }

        public string Root { get; }

        public string Store => Path.Combine(this.Root, "store");

        public string KeyDir(string key) => Path.Combine(this.Store, "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'));

        public void WriteKey(string key, IDictionary<string, string> values)
        {
            Directory.CreateDirectory(this.KeyDir(key));
            new XElement("values", values.Select(v => new XElement("value",
                new XAttribute("name", v.Key), new XAttribute("type", "string"), v.Value)))
                .Save(Path.Combine(this.KeyDir(key), "values.xml"));
        }

        /// <summary>
        /// The key's string values, or null when the key doesn't exist.
        /// </summary>
        public Dictionary<string, string> ReadKey(string key)
        {
            string file = Path.Combine(this.KeyDir(key), "values.xml");
            if (!Directory.Exists(this.KeyDir(key)))
            {
                return null;
            }
            return File.Exists(file) ? ReadValues(file) : new Dictionary<string, string>();
        }

        /// <summary>
        /// The values of a key's values.xml, by name.
        /// </summary>
        public static Dictionary<string, string> ReadValues(string file)
        {
            return XElement.Load(file).Elements("value").ToDictionary(v => (string)v.Attribute("name"), v => v.Value);
        }

        /// <summary>
        /// An executable shell script; its name may end in .exe, as an uninstaller's does.
        /// </summary>
        public string Script(string name, string body)
        {
            string path = Path.Combine(this.Root, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Run("chmod", "+x " + path, this.Root, new Dictionary<string, string>());
            return path;
        }

        /// <summary>
        /// Runs a built tool of the solution under mono, on this run's registry store, and returns
        /// what it printed.
        /// </summary>
        public string RunTool(string exeName, string workDir, params string[] args)
        {
            string stubs = FindUp(Path.Combine("stubs", "bin"));
            var environment = new Dictionary<string, string>
            {
                ["MONO_REGISTRY_PATH"] = this.Store,
                ["MONO_IOMAP"] = "all",
                ["PATH"] = stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"),
            };
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName);
            return Run("mono", exe + " " + string.Join(" ", args), workDir, environment);
        }

        public void Dispose()
        {
            Directory.Delete(this.Root, true);
        }

        private static string Run(string fileName, string arguments, string workDir, IDictionary<string, string> environment)
        {
            using (Process process = new Process())
            {
                process.StartInfo.FileName = fileName;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.WorkingDirectory = workDir;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                foreach (var variable in environment)
                {
                    process.StartInfo.EnvironmentVariables[variable.Key] = variable.Value;
                }
                process.Start();
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    Assert.Fail(fileName + " " + arguments + " did not end");
                }
                return output.Result + error.Result;
            }
        }

        internal static string FindUp(string relative)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, relative)))
                {
                    return Path.Combine(dir.FullName, relative);
                }
            }
            throw new DirectoryNotFoundException(relative);
        }
    }
}
