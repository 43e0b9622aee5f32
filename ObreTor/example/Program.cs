// Does the part of the shell's extension host (not to be had here) that loads ObreTor's handler: creates
// ObreTor.ContextMenuHandler and ObreTor.ProfileMetadata from their registration (ObreTor.exe /RegServer) as
// mscoree does for the host, prints the menu, the parameters of the given menu ids, and runs one handler call.
// Usage: HostExample [menu id]... [call argument...]
//   e.g. HostExample 1 4 SignWithDefaultProfile /tmp/doc.txt /tmp/doc.txt.sig false
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Scripting;

namespace HostExample
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            object handler = CreateObject("ObreTor.ContextMenuHandler");
            object metadata = CreateObject("ObreTor.ProfileMetadata");

            Console.WriteLine("Menu:");
            Print(Call(handler, "GetMenuStructure", new Dictionary())[0], "  ");

            int next = 0, id;
            for (; next < args.Length && int.TryParse(args[next], out id); next++)
            {
                Console.WriteLine("Parameters of " + id + ":");
                Print(Call(metadata, "GetParametersOptions", id, new Dictionary())[1], "  ");
            }

            if (next < args.Length)
            {
                MethodInfo method = handler.GetType().GetMethod(args[next]);
                object[] callArgs = method.GetParameters()
                    .Select((p, i) => Convert.ChangeType(args[next + 1 + i], p.ParameterType)).ToArray();
                Console.WriteLine("Calling " + method.Name + "(" + string.Join(", ", callArgs) + ")");
                Call(handler, method.Name, callArgs);
            }
        }

        // What COM activation does with the registry entries: ProgId -> CLSID -> InprocServer32's CodeBase and Class.
        static object CreateObject(string progId)
        {
            using (RegistryKey clsid = Registry.ClassesRoot.OpenSubKey(progId + "\\CLSID"))
            {
                if (clsid == null)
                    throw new InvalidOperationException(progId + " is not registered: run ObreTor.exe /RegServer");
                using (RegistryKey server = Registry.ClassesRoot.OpenSubKey("CLSID\\" + clsid.GetValue("") + "\\InprocServer32"))
                {
                    string codeBase = (string)server.GetValue("CodeBase");
                    return Assembly.LoadFrom(codeBase.Substring("file:///".Length)).CreateInstance((string)server.GetValue("Class"));
                }
            }
        }

        // A late-bound (IDispatch) call; the array holds the by-ref arguments' values afterwards.
        static object[] Call(object target, string name, params object[] args)
        {
            target.GetType().InvokeMember(name, BindingFlags.InvokeMethod, null, target, args);
            return args;
        }

        // Keys with their values (enum values as the numbers the host receives), nested dictionaries indented.
        static void Print(object dictionary, string indent)
        {
            var dict = (Dictionary)dictionary;
            object[] keys = (object[])dict.Keys(), items = (object[])dict.Items();
            for (int i = 0; i < keys.Length; i++)
            {
                if (items[i] is Dictionary)
                {
                    Console.WriteLine(indent + keys[i] + ":");
                    Print(items[i], indent + "  ");
                }
                else
                    Console.WriteLine(indent + keys[i] + " = " + (items[i] is Enum ? Convert.ToInt32(items[i]) : items[i]));
            }
        }
    }
}
