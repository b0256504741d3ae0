/*
 * Supplies a COM-visible icon overlay handler's settings to its base class: an icon file located
 * beside the running assembly, plus the text "completed" for both the file-name-start and
 * folder-contains properties.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using IconOverlayHandlers;

namespace TMIconOverlayHandlerCompleted
{
    [ComVisible(true)]
    [Guid("b85ac49c-a988-4430-a6ef-ed5847c01516")]
    public class _tordaRelIconOverlayHandlerCompleted : IconOverlayHandlerBase
    {
        protected override string OverlayIconFilePath
        {
            get
            {
                var codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                var uriBuilder = new UriBuilder(codeBase);
                // CodeBase is a file URI, so UriBuilder extracts its path and unescaping turns
                // sequences like %20 back into spaces.
                var path = Uri.UnescapeDataString(uriBuilder.Path);
                return Path.Combine(Path.GetDirectoryName(path),
                    "completed.ico");
            }
        }

        protected override string FileNameStart
        {
            get
            {
                return "completed";
            }
        }
        protected override string FolderContainsInfo
        {
            get
            {
                return "completed";
            }
        }
    }
}
