using System.IO;
using UnityEngine;

namespace pellavel.utils
{
	public static class Path
	{
	    public static string MakePath( string path, string subpath, char separator )
	    {
	        if ( string.IsNullOrEmpty( path ) )
	            return subpath;

	        if ( string.IsNullOrEmpty( subpath ) )
	            return path;

	        // No check for a separator already present, so "a/" plus "b" gives "a//b".
	        return path + separator + subpath;
	    }

	    public static string GetFullFileNameWithoutExtension( string filePath )
    	{
			if ( string.IsNullOrEmpty( filePath ) )
				return filePath;

    		// A dot in a directory name with no file extension truncates the path there, e.g.
    		// "dir.v/file" gives "dir".
    		int last = filePath.LastIndexOf( '.' );

    		if ( last != -1 )
    			filePath = filePath.Substring( 0, last );

			return filePath;
    	}
	}
}
