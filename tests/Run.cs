using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Program.Tests
{
    /// <summary>A scratch folder, deleted after the test.</summary>
    public sealed class Scratch : IDisposable
    {
        public string Dir { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ptest-" + Guid.NewGuid().ToString("N"))).FullName;
        public string this[string name] => Path.Combine(Dir, name);
        public void Dispose() { try { Directory.Delete(Dir, true); } catch (IOException) { } }
    }

    /// <summary>Starts a built program as a user does: mono &lt;exe&gt; &lt;args&gt;.</summary>
    public static class Run
    {
        public static string Exe(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);

        public static (int Code, string Out, string Err) Mono(string program, string workDir, IDictionary<string, string> env, params string[] args)
            => Start("mono", workDir, env, new[] { program.Contains("/") ? program : Exe(program) }.Concat(args).ToArray());

        public static (int Code, string Out, string Err) Start(string file, string workDir, IDictionary<string, string> env, params string[] args)
        {
            var info = new ProcessStartInfo(file, string.Join(" ", args.Select(Quote)))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = workDir ?? Environment.CurrentDirectory,
            };
            foreach (var pair in env ?? new Dictionary<string, string>()) info.EnvironmentVariables[pair.Key] = pair.Value;
            using (var process = Process.Start(info))
            {
                var err = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(120000)) { process.Kill(); throw new TimeoutException(file + " " + info.Arguments); }
                process.WaitForExit();
                return (process.ExitCode, output, err.Result);
            }
        }

        static string Quote(string arg) => "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}
