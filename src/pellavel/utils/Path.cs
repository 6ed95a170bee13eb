using System.IO;
using UnityEngine;

namespace pellavel.utils
{
	public static class Path
	{
	    /// <summary>
	    /// Trailing separators on path are trimmed so one joins the parts, e.g. ("a/b//", "c", '/')
	    /// gives "a/b/c"; an empty side returns the other unchanged.
	    /// </summary>
	    public static string MakePath( string path, string subpath, char separator )
	    {
	        if ( string.IsNullOrEmpty( path ) )
	            return subpath;

	        if ( string.IsNullOrEmpty( subpath ) )
	            return path;

	        return path.TrimEnd( separator ) + separator + subpath;
	    }

	    public static string GetFullFileNameWithoutExtension( string filePath )
    	{
			if ( string.IsNullOrEmpty( filePath ) )
				return filePath;

    		int last = filePath.LastIndexOf( '.' );

    		// The dot counts only after the last slash or backslash, so "dir.v2/file" stays whole
    		// and "dir/a.tar.gz" becomes "dir/a.tar".
    		if ( last > filePath.LastIndexOfAny( new[] { '/', '\\' } ) )
    			filePath = filePath.Substring( 0, last );

			return filePath;
    	}
	}
}
