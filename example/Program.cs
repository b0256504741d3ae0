/*
 * Lets the two overlay handler classes be registered, unregistered and queried from the command
 * line, much as regasm and Explorer would. "register" or "unregister" finds each handler's static
 * method marked with the matching COM attribute and calls it with the handler's Type. Any other
 * arguments are treated as folders. For each folder, the overlay identifier subkeys are read from
 * the local machine hive. Each subkey whose default value is one of these classes' GUIDs has its
 * class created and asked IsMemberOf, and on S_OK also GetOverlayInfo and GetPriority.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using IconOverlayHandlers;
using TMIconOverlayHandlerCompleted;
using TMIconOverlayHandlerUploading;

namespace OverlayHost
{
    /// <summary>
    /// Stands in for regasm and Explorer: registers the handler classes, and asks the registered
    /// ones about folders as Explorer does.
    /// </summary>
    public static class Program
    {
        // The COM classes this host can create, as regasm would have registered them.
        static readonly Type[] HandlerClasses =
        {
            typeof(_tordaRelIconOverlayHandlerUploading),
            typeof(_tordaRelIconOverlayHandlerCompleted)
        };

        const string IdentifiersKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers";

        const uint SFGAO_FOLDER = 0x20000000;
        const uint SFGAO_FILESYSTEM = 0x40000000;

        const int MAX_PATH = 260;

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: OverlayHost register | unregister | FOLDER...");
                // With no arguments the host prints usage and exits with 2, not 0.
                return 2;
            }
            if (args[0] == "register" || args[0] == "unregister")
            {
                Type attribute = args[0] == "register" ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
                foreach (Type handler in HandlerClasses)
                {
                    // FlattenHierarchy also finds public and protected static methods declared on
                    // a base class. First throws InvalidOperationException when no method carries
                    // the attribute.
                    MethodInfo function = handler.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                        .First(m => m.IsDefined(attribute, false));
                    // The static method receives the handler's Type as its only argument, as
                    // regasm passes it.
                    function.Invoke(null, new object[] { handler });
                    // Appending "ed" gives "registered" or "unregistered".
                    Console.WriteLine(args[0] + "ed " + handler.FullName);
                }
                return 0;
            }
            // Every argument is taken as a folder, so the first is not skipped here.
            foreach (string folder in args)
            {
                AskHandlers(folder);
            }
            return 0;
        }

        static void AskHandlers(string folder)
        {
            // If the identifiers key is missing, OpenSubKey returns null and no line is printed
            // for the folder.
            using (RegistryKey identifiers = Registry.LocalMachine.OpenSubKey(IdentifiersKey))
            {
                if (identifiers == null)
                {
                    return;
                }
                foreach (string name in identifiers.GetSubKeyNames())
                {
                    string clsid;
                    using (RegistryKey key = identifiers.OpenSubKey(name))
                    {
                        clsid = key.GetValue(string.Empty) as string;
                    }
                    // Subkeys with no string default value, or whose GUID belongs to no class in
                    // HandlerClasses, are skipped.
                    Type handlerClass = HandlerClasses.FirstOrDefault(t => clsid != null && t.GUID == new Guid(clsid));
                    if (handlerClass == null)
                    {
                        continue;
                    }
                    IShellIconOverlayIdentifier handler = (IShellIconOverlayIdentifier)Activator.CreateInstance(handlerClass);
                    // The attributes claim a file-system folder, as Explorer would pass for a
                    // directory; the result is printed as eight hex digits, e.g. 0x00000001 for
                    // S_FALSE.
                    int hr = handler.IsMemberOf(folder, SFGAO_FILESYSTEM | SFGAO_FOLDER);
                    string line = string.Format("{0}: {1} IsMemberOf 0x{2:X8}", folder, handlerClass.Name, hr);
                    if (hr == (int)HRESULT.S_OK)
                    {
                        // Two bytes per UTF-16 character: 260 characters take 520 bytes.
                        IntPtr buffer = Marshal.AllocHGlobal(MAX_PATH * 2);
                        try
                        {
                            // A leading terminator makes the buffer read as an empty string if
                            // GetOverlayInfo writes no path into it.
                            Marshal.WriteInt16(buffer, 0, 0);
                            int iconIndex;
                            uint flags;
                            int priority;
                            handler.GetOverlayInfo(buffer, MAX_PATH, out iconIndex, out flags);
                            handler.GetPriority(out priority);
                            line += string.Format(", icon {0}, index {1}, priority {2}", Marshal.PtrToStringUni(buffer), iconIndex, priority);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(buffer);
                        }
                    }
                    Console.WriteLine(line);
                }
            }
        }
    }
}
