/*
 * Exposes a COM-visible icon-overlay handler with a fixed Guid that hands its base class an icon
 * path beside the running assembly, plus "uploading" as both file-name start and folder marker.
 */
using System;
using System.Runtime.InteropServices;

namespace TMIconOverlayHandlerUploading
{
    [
	    Guid( "3080EB84-27E7-4bf8-896F-294FF8D2ED71" ),
	    ComVisible( true )
    ]
    public class _tordaRelIconOverlayHandlerUploading : IconOverlayHandlers.IconOverlayHandlerBase
    {
        protected override string OverlayIconFilePath
        {
            get
            {
				//! building a path to 'uploading.ico' next to this assembly
				string sAssemblyCodeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
				UriBuilder uri = new UriBuilder( sAssemblyCodeBase );
				// CodeBase is an escaped URI, so unescaping turns "My%20Dir" back into "My Dir"
				// before the directory is taken.
				string sAssemblyPath = System.Uri.UnescapeDataString( uri.Path );
				return System.IO.Path.Combine( System.IO.Path.GetDirectoryName( sAssemblyPath ), "uploading.ico" );
            }
        }

        protected override string FileNameStart
        {
            get 
            {
                return "uploading";
            }
        }

        protected override string FolderContainsInfo
        {
            get 
            { 
                return "uploading";
            }
        }
    }
}
