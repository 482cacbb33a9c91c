// Stand-in for the exception types of the maker's container library (ZenbeFen.SetupTooling.BoHelper),
// which no registry serves. Exception types only: the library that throws them is not here.
using System;

namespace ZenbeFen.SetupTooling.BoHelper.Exceptions
{
    public class ContainerStatus
    {
        public ContainerStatus(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class ContainerInitializationException : Exception
    {
        public ContainerInitializationException(ContainerStatus status, Exception innerException = null)
            : base(status?.Message ?? innerException?.Message, innerException)
        {
            Status = status;
        }

        public ContainerStatus Status { get; }
    }

    public class ContainerUpdateException : Exception
    {
        public ContainerUpdateException(Exception innerException)
            : base(innerException?.Message, innerException)
        {
        }
    }
}
