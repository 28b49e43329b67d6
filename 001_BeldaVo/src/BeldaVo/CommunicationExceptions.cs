/*
 * Declares nine exception types, one for each failure area such as communication, login, firmware
 * update, password change or stream settings fetch. Each one derives directly from Exception and
 * is marked serializable.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace BeldaVo
{
    /// <summary>
    /// None of these types shares a base other than Exception. A handler that treats them all alike
    /// must catch Exception, and one that tells them apart must catch each type by name.
    /// </summary>
    [Serializable]
    public class FailedToCommunicateException : Exception
    {
        /// <summary>
        /// Leaves Message as the default that Exception supplies. The other two overloads pass
        /// their message straight to the base constructor, and the third also passes the inner
        /// exception so the cause is kept.
        /// </summary>
        public FailedToCommunicateException() { }
        public FailedToCommunicateException(string message) : base(message) { }
        public FailedToCommunicateException(string message, Exception inner) : base(message, inner) { }
    }

    [Serializable]
    public class LoginException : Exception
    {
        public LoginException() { }
        public LoginException(string message) : base(message) { }
        public LoginException(string message, Exception inner) : base(message, inner) { }
    }

    [Serializable]
    public class BitrateEntryException : Exception
    {
        public BitrateEntryException() { }
        public BitrateEntryException(string message) : base(message) { }
        public BitrateEntryException(string message, Exception inner) : base(message, inner) { }
    }

    [Serializable]
    public class UserInputException : Exception
    {
        public UserInputException() { }
        public UserInputException(string message) : base(message) { }
        public UserInputException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The dummy model never throws this type; its UpdateFirmware reports failure by returning -1.
    /// </summary>
    [Serializable]
    public class FailedToUpdateFirmwareException : Exception
    {
        public FailedToUpdateFirmwareException() { }
        public FailedToUpdateFirmwareException(string message) : base(message) { }
        public FailedToUpdateFirmwareException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// When a stream settings fetch fails for lack of a connection, the dummy model raises
    /// FailedToCommunicateException, not this type.
    /// </summary>
    [Serializable]
    public class StreamSettingsFetchException : Exception
    {
        public StreamSettingsFetchException() { }
        public StreamSettingsFetchException(string message) : base(message) { }
        public StreamSettingsFetchException(string message, Exception inner) : base(message, inner) { }
    }

    [Serializable]
    public class SelfCleanCommandException : Exception
    {
        public SelfCleanCommandException() { }
        public SelfCleanCommandException(string message) : base(message) { }
        public SelfCleanCommandException(string message, Exception inner) : base(message, inner) { }
    }

    [Serializable]
    public class ChangePasswordException : Exception
    {
        public ChangePasswordException() { }
        public ChangePasswordException(string message) : base(message) { }
        public ChangePasswordException(string message, Exception inner) : base(message, inner) { }
    }

    [Serializable]
    public class DalsanixException : Exception
    {
        public DalsanixException() { }
        public DalsanixException(string message) : base(message) { }
        public DalsanixException(string message, Exception inner) : base(message, inner) { }
    }
}
