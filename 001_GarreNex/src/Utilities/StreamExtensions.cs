/*
 * Adds ReadAllBytes to streams; a MemoryStream returns its whole buffer regardless of position,
 * while any other stream is copied from its current position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GarreNex.Utilities
{
    public static class StreamExtensions
    {
        public static byte[] ReadAllBytes(this Stream instream)
        {
            if (instream is MemoryStream)
                return ((MemoryStream)instream).ToArray();

            using (var memoryStream = new MemoryStream())
            {
                instream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
