/*
 * Exception whose message is the given text prefixed with "invalid crc checksum: ".
 */
using System;

public class InvalidCRCException : Exception
{
    public InvalidCRCException(string message)
        : base("invalid crc checksum: " + message)
    { }
}
