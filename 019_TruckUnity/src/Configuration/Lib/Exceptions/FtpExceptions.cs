using System;

namespace Truck.Unity.Configuration.Lib.Exceptions
{
    /// <summary>
    /// The file to upload already exists on the device and overwriting was not asked for.
    /// </summary>
    public class FileExistsException : Exception
    {
        public FileExistsException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The upload directory is missing on the device's FTP server.
    /// </summary>
    public class MissingFTPDirectoryException : Exception
    {
        public MissingFTPDirectoryException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The FTP server gave no stream for the file to write.
    /// </summary>
    public class FtpStreamException : Exception
    {
        public FtpStreamException(string message) : base(message)
        {
        }
    }
}
