// Stand-in for Windows' reg.exe, built as reg.exe for runs under Mono. It does only what the
// installer tools call: "reg copy HKLM\<from> HKLM\<to> [/s] /f" copies the key's values and, with
// /s, its subkeys; "reg delete HKLM\<key> /f" deletes the key and all below it. It works through
// Microsoft.Win32.Registry, so under Mono it shares the store that MONO_REGISTRY_PATH names.
using System;
using System.Linq;
using Microsoft.Win32;

namespace StubReg
{
    static class Program
    {
        const string Hive = @"HKLM\";

        static int Main(string[] args)
        {
            string[] keys = args.Skip(1).Where(arg => !arg.StartsWith("/")).ToArray();
            if (keys.Any(key => !key.StartsWith(Hive, StringComparison.OrdinalIgnoreCase)))
            {
                return Fail("Invalid key name.");
            }
            keys = keys.Select(key => key.Substring(Hive.Length)).ToArray();
            string verb = args.Length > 0 ? args[0].ToLowerInvariant() : "";

            if (verb == "copy" && keys.Length == 2)
            {
                using (RegistryKey source = Registry.LocalMachine.OpenSubKey(keys[0]))
                {
                    if (source == null)
                    {
                        return Fail("The system was unable to find the specified registry key or value.");
                    }
                    using (RegistryKey target = Registry.LocalMachine.CreateSubKey(keys[1]))
                    {
                        Copy(source, target, args.Contains("/s", StringComparer.OrdinalIgnoreCase));
                    }
                }
            }
            else if (verb == "delete" && keys.Length == 1)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keys[0]))
                {
                    if (key == null)
                    {
                        return Fail("The system was unable to find the specified registry key or value.");
                    }
                }
                Registry.LocalMachine.DeleteSubKeyTree(keys[0]);
            }
            else
            {
                return Fail("Invalid syntax.");
            }
            Console.WriteLine("The operation completed successfully.");
            return 0;
        }

        static void Copy(RegistryKey source, RegistryKey target, bool withSubKeys)
        {
            foreach (string name in source.GetValueNames())
            {
                target.SetValue(name, source.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), source.GetValueKind(name));
            }
            if (!withSubKeys)
            {
                return;
            }
            foreach (string name in source.GetSubKeyNames())
            {
                using (RegistryKey from = source.OpenSubKey(name))
                using (RegistryKey to = target.CreateSubKey(name))
                {
                    Copy(from, to, true);
                }
            }
        }

        static int Fail(string message)
        {
            Console.Error.WriteLine("ERROR: " + message);
            return 1;
        }
    }
}
