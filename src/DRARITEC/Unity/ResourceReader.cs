/*
 * Reads text assets from Resources through the generic file-reader interface. TryOpenFile wraps
 * the asset's text in a StringReader, or returns null if no text asset loads; OpenFile turns that
 * null into an exception.
 */
using UnityEngine;
using System.IO;
using System;

namespace DRARITEC.Unity
{
    public class ResourceReader : DRARITEC.Generic.IFileReader
    {
        public TextReader OpenFile(string filename)
        {
            TextReader reader = TryOpenFile(filename);

            if (reader == null)
            {
                throw new Exception("Text Asset didn't load properly! " + filename);
            }

            return reader;
        }

        public TextReader TryOpenFile(string filename)
        {
            // filename is a Resources path without an extension; a missing asset or an asset of
            // another type gives null here.
            TextAsset textAsset = Resources.Load(filename, typeof(TextAsset)) as TextAsset;

            return (textAsset != null)
                ? new StringReader(textAsset.text)
                : null;
        }
    }
}
