// Stand-in for the host program's part in 003: writes the request into shared memory Mem<id> and runs the program with the id in this process.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace JalleroHost
{
    public static class Program
    {
        const int DefaultId = 4711;
        const int BuiltInId = 1251220;

        static int Main(string[] args)
        {
            var id = args.Length > 2 ? int.Parse(args[2]) : DefaultId;
            if (args.Length < 2 || id == BuiltInId)
            {
                Console.Error.WriteLine($"usage: JalleroHost <program.exe> <request.json> [id]  (id not {BuiltInId}, default {DefaultId})");
                return 2;
            }
            var program = Path.GetFullPath(args[0]);
            var request = Encoding.UTF8.GetBytes(File.ReadAllText(args[1]));
            var capacity = Math.Max(request.Length, 4096);

            // Layout of Mem<id>: Int32 payload length at byte 0, Int32 capacity at byte 4, payload from byte 8.
            using (var memory = MemoryMappedFile.CreateNew("Mem" + id, 8 + capacity))
            using (var view = memory.CreateViewAccessor())
            {
                view.Write(0, request.Length);
                view.Write(4, capacity);
                view.WriteArray(8, request, 0, request.Length);

                // Mono shares named memory only inside one process, so the program runs here, in its own AppDomain.
                var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(program), ConfigurationFile = program + ".config" };
                var domain = AppDomain.CreateDomain("Program", null, setup);
                domain.ExecuteAssembly(program, new[] { id.ToString() });
                AppDomain.Unload(domain);

                Console.WriteLine($"Mem{id} after the run: {view.ReadInt32(0)} bytes");
            }
            Console.WriteLine("Exit code: " + Environment.ExitCode);
            return Environment.ExitCode;
        }
    }
}
