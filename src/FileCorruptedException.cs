/*
 * Defines the error raised when a stored character record fails its checksum on reading.
 */
using System;

public class FileCorruptedException : Exception {
    public FileCorruptedException()
    {

    }
}
