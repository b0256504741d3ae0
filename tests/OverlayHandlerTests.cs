/*
 * Checks the overlay handlers directly through IShellIconOverlayIdentifier, without Explorer. Each
 * test gets a new empty temporary folder. The membership tests write the ".2memory.conf" marker
 * file into that folder. The overlay-info tests check the icon path, the flags and the buffer-size
 * handling. The registration test writes and deletes the handler's identifier key under the local
 * machine hive, and restores it afterwards if it existed before.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using IconOverlayHandlers;
using TMIconOverlayHandlerCompleted;
using TMIconOverlayHandlerUploading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor and Dispose create and
    /// recursively delete a separate folder per test.
    /// </summary>
    public class OverlayHandlerTests : IDisposable
    {
        const uint SFGAO_FOLDER_FILESYSTEM = 0x20000000 | 0x40000000;

        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public OverlayHandlerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        static IShellIconOverlayIdentifier Create(Type handlerClass)
        {
            return (IShellIconOverlayIdentifier)Activator.CreateInstance(handlerClass);
        }

        [Theory]
        [InlineData(typeof(_tordaRelIconOverlayHandlerUploading), "uploading", "completed")]
        [InlineData(typeof(_tordaRelIconOverlayHandlerCompleted), "completed", "uploading")]
        public void IsMemberOf_badges_a_folder_marked_with_its_state(Type handlerClass, string marker, string otherMarker)
        {
            IShellIconOverlayIdentifier handler = Create(handlerClass);
            string conf = Path.Combine(folder, ".2memory.conf");

            // A file reading "state=" plus the handler's own word makes the folder a member
            // (S_OK). Rewriting it with only the other handler's word makes IsMemberOf return
            // S_FALSE.
            File.WriteAllText(conf, "state=" + marker + "\n");
            Assert.Equal((int)HRESULT.S_OK, handler.IsMemberOf(folder, SFGAO_FOLDER_FILESYSTEM));

            File.WriteAllText(conf, otherMarker);
            Assert.Equal((int)HRESULT.S_FALSE, handler.IsMemberOf(folder, SFGAO_FOLDER_FILESYSTEM));
        }

        [Fact]
        public void IsMemberOf_declines_an_unmarked_folder_and_fails_on_a_null_path()
        {
            IShellIconOverlayIdentifier handler = Create(typeof(_tordaRelIconOverlayHandlerUploading));

            // With no marker file the folder is simply not a member (S_FALSE), while a null path
            // yields E_FAIL. The unchecked cast is needed because E_FAIL has its high bit set.
            Assert.Equal((int)HRESULT.S_FALSE, handler.IsMemberOf(folder, SFGAO_FOLDER_FILESYSTEM));
            Assert.Equal(unchecked((int)HRESULT.E_FAIL), handler.IsMemberOf(null, SFGAO_FOLDER_FILESYSTEM));
        }

        [Theory]
        [InlineData(typeof(_tordaRelIconOverlayHandlerUploading), "uploading.ico")]
        [InlineData(typeof(_tordaRelIconOverlayHandlerCompleted), "completed.ico")]
        public void GetOverlayInfo_names_the_icon_beside_the_handler_assembly(Type handlerClass, string icon)
        {
            IShellIconOverlayIdentifier handler = Create(handlerClass);
            string expected = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, icon);
            // 520 bytes holds 260 UTF-16 characters, matching the cchMax passed below.
            IntPtr buffer = Marshal.AllocHGlobal(520);
            try
            {
                int iconIndex;
                uint flags;
                int priority;
                Assert.Equal((int)HRESULT.S_OK, handler.GetOverlayInfo(buffer, 260, out iconIndex, out flags));
                Assert.Equal(expected, Marshal.PtrToStringUni(buffer));
                // The icon file must exist in the test output directory, next to the handler
                // assembly.
                Assert.True(File.Exists(expected));
                Assert.Equal(0, iconIndex);
                // Both flags are expected: the handler supplies an icon file and an index, here 0.
                Assert.Equal((uint)(HFLAGS.ISIOI_ICONFILE | HFLAGS.ISIOI_ICONINDEX), flags);
                Assert.Equal((int)HRESULT.S_OK, handler.GetPriority(out priority));
                Assert.Equal(0, priority);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [Fact]
        public void GetOverlayInfo_writes_the_path_only_into_a_buffer_of_enough_characters()
        {
            IShellIconOverlayIdentifier handler = Create(typeof(_tordaRelIconOverlayHandlerCompleted));
            string expected = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "completed.ico");
            // The buffer holds exactly the path plus its terminator.
            IntPtr buffer = Marshal.AllocHGlobal((expected.Length + 1) * 2);
            try
            {
                int iconIndex;
                uint flags;
                // A known pattern in the first eight bytes shows whether the handler wrote
                // anything.
                Marshal.WriteInt64(buffer, 0x0123456789ABCDEF);
                // A cchMax equal to the path length leaves no room for the terminator, so the
                // buffer must stay untouched. For a 40-character path, 40 writes nothing and 41
                // writes the path.
                handler.GetOverlayInfo(buffer, expected.Length, out iconIndex, out flags);
                Assert.Equal(0x0123456789ABCDEF, Marshal.ReadInt64(buffer));

                handler.GetOverlayInfo(buffer, expected.Length + 1, out iconIndex, out flags);
                Assert.Equal(expected, Marshal.PtrToStringUni(buffer));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [Fact]
        public void Register_writes_the_identifier_key_and_Unregister_deletes_it()
        {
            Type handlerClass = typeof(_tordaRelIconOverlayHandlerUploading);
            // The test expects the key name to be the class name with four leading spaces.
            string keyName = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers\\    " + handlerClass.Name;
            // Remembering an existing registration lets the finally block put it back, so the test
            // does not remove a real registration.
            bool registeredBefore = Registry.LocalMachine.OpenSubKey(keyName) != null;
            try
            {
                IconOverlayHandlerBase.Register(handlerClass);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    // The key's default value must be the class's GUID in braces, which is what
                    // the host matches against.
                    Assert.Equal("{3080EB84-27E7-4BF8-896F-294FF8D2ED71}", key.GetValue(string.Empty));
                }

                IconOverlayHandlerBase.Unregister(handlerClass);
                Assert.Null(Registry.LocalMachine.OpenSubKey(keyName));
                // Unregistering a key that is already gone throws ArgumentException, so a second
                // Unregister fails.
                Assert.Throws<ArgumentException>(() => IconOverlayHandlerBase.Unregister(handlerClass));
            }
            finally
            {
                if (registeredBefore)
                {
                    IconOverlayHandlerBase.Register(handlerClass);
                }
            }
        }
    }
}
