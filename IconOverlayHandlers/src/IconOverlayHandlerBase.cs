using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.IO;

namespace IconOverlayHandlers
{
    [Guid("cba1fb1a-1e0f-4cb5-96b3-82cbd006484d")]
    [ComVisible(false)]
    public class IconOverlayHandlerBase : IShellIconOverlayIdentifier
    {
        //Holds path of Icon
        String iconPath = "";

        // Determines whether handler shoud overlay for this item.
        // path - fully qualified path of the item.
        // attributes - the attributes of the item.
        // returns S_OK if the item to be overlaid, S_FALSE otherwise.

        //The Shell calls this method twice, and overlaying only occurs if both return the same value: 
        //For a file, the Shell calls the method by passing SFGAO_FILESYSTEM | SFGAO_FILESYSANCESTOR.
        //For a directory, The Shell calls the method by passing SFGAO_FILESYSTEM | SFGAO_FOLDER.

        protected virtual string OverlayIconFilePath
        {
            get { return ""; }
        }

        protected string TargetDirectory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "IconOverlayTest").ToLowerInvariant(); }
        }

        protected virtual int Priority { get { return 0; } }

        protected virtual string FileNameStart { get { return string.Empty; } }

        protected virtual string FolderContainsInfo { get { return string.Empty; } }


        public int IsMemberOf(string path, uint attributes)
        {
            try
            {
                // The marker file sits directly inside the queried path, so only folders that hold
                // this file get the overlay.
                string confFile = Path.Combine(path, ".2memory.conf");

                if (File.Exists(confFile))
                {
                    String projectName = ReadFile(confFile);

                    // An empty FolderContainsInfo matches any readable file; a null result from
                    // ReadFile throws here and is turned into E_FAIL below.
                    if (projectName.Contains(FolderContainsInfo)){
                        return (int)HRESULT.S_OK;
                    }
                }

                return (int)HRESULT.S_FALSE;

            }
            catch
            {
                // Any exception becomes E_FAIL, so the shell shows no overlay for that item.
                return unchecked((int)HRESULT.E_FAIL);
            }
        }


        private String ReadFile(String filePath)
        {
            try
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (Exception)
            {
                // A read failure yields null rather than throwing, so the caller has to cope with
                // null.
                return null;
            }
        }


        // Returns information about the overlay.
        // iconFileBuffer - path to the file containing the icon.
        // iconFileBufferSize - length of the buffer to contain the path.
        // iconIndex - the index of the icon within the icon file returned in iconFileBuffer.
        // flags - HFLAGS value specifying the desired handler behavior.
        // returns S_OK if successful.

        // Inside the system, icons are represented in two ways, both of which are valid: 
        //flags == ISIOI_ICONFILE    The handler passes the path and name of a file that contains the icon to use for the overlay, 
        //              along with the index of the icon within the file to use.Typically, this file will be the same file as contains the handler's code, 
        //              but that isn't necessary
        //flags == ISIOI_ICONINDEX The handler passes the identifier for an icon resource. 
        //              The location of the icon must be within the system's icon bank. 
        //              The Shell then looks up the appropriate icon by searching this bank.
        public int GetOverlayInfo(IntPtr iconFileBuffer, int iconFileBufferSize, out int iconIndex, out uint flags)
        {

            //Get relative location of the file
            String path = OverlayIconFilePath;

            // Unicode here is UTF-16, two bytes per character, so a 10-character path takes 20
            // bytes.
            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(path);

            // The buffer size counts characters; the path and its terminator must fit, else the
            // buffer stays untouched and S_OK is still returned.
            if (path.Length < iconFileBufferSize)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    Marshal.WriteByte(iconFileBuffer, i, bytes[i]);
                }

                //Add two final zeros to indicate ending
                Marshal.WriteByte(iconFileBuffer, bytes.Length, 0);
                // Two zero bytes form one UTF-16 null character that ends the string.
                Marshal.WriteByte(iconFileBuffer, bytes.Length + 1, 0);                  
            }


            // Index 0 picks the first icon in the file named above.
            iconIndex = 0;

            //Icon next to file
            flags = (uint)(HFLAGS.ISIOI_ICONFILE | HFLAGS.ISIOI_ICONINDEX);

            // Always reports success, even when the path was not written.
            return (int)HRESULT.S_OK;
        }

        // Returns the relative priority of the handler.
        // priority - the relative priority of this handler, from 0 (highest priority) to 100 (lowest priority).
        // returns S_OK if successful.
        public int GetPriority(out int priority)
        {
            // The shell expects a value from 0, the highest, to 100, the lowest.
            priority = this.Priority;
            return (int)HRESULT.S_OK;
        }

        [ComRegisterFunction]
        public static void Register(Type t)
        {
            // CreateSubKey opens the key if it already exists, so registering twice overwrites the
            // value.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(
            // Must name ahead of com_class name and have a leading space
            "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers\\" + "    " + t.Name))
            {
                // The "B" format adds braces, for example {CBA1FB1A-1E0F-4CB5-96B3-82CBD006484D}.
                key.SetValue(string.Empty, t.GUID.ToString("B").ToUpper());
            }
            // 134217728 = SHCNE_ASSOCCHANGED;
            // 0 = SHCNF_IDLIST;
            ShellInterop.SHChangeNotify(134217728, 0, IntPtr.Zero, IntPtr.Zero);
            
        }

        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            // DeleteSubKeyTree throws if the key is missing, so unregistering twice fails.
            Registry.LocalMachine.DeleteSubKeyTree
            ("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers\\" + "    " + t.Name);
            // 134217728 = SHCNE_ASSOCCHANGED;
            // 0 = SHCNF_IDLIST;
            ShellInterop.SHChangeNotify(134217728, 0, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
