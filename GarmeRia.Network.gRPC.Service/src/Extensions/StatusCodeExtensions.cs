using Grpc.Core;

namespace GarmeRia.Network.gRPC.Extensions
{
    /// <summary>
    /// Maps gRPC status codes onto the HTTP status codes the app's responses carry, so gRPC and
    /// REST replies are checked the same way.
    /// </summary>
    public static class StatusCodeExtensions
    {
        /// <summary>
        /// The HTTP status that stands for the gRPC status, e.g. Unauthenticated is 401 and
        /// Unavailable is 503.
        /// </summary>
        public static int ToHttpCode(this StatusCode statusCode)
        {
            switch (statusCode)
            {
                case StatusCode.OK:
                    return 200;
                case StatusCode.InvalidArgument:
                case StatusCode.FailedPrecondition:
                case StatusCode.OutOfRange:
                    return 400;
                case StatusCode.Unauthenticated:
                    return 401;
                case StatusCode.PermissionDenied:
                    return 403;
                case StatusCode.NotFound:
                    return 404;
                case StatusCode.AlreadyExists:
                case StatusCode.Aborted:
                    return 409;
                case StatusCode.ResourceExhausted:
                    return 429;
                case StatusCode.Cancelled:
                    return 499;
                case StatusCode.Unimplemented:
                    return 501;
                case StatusCode.Unavailable:
                    return 503;
                case StatusCode.DeadlineExceeded:
                    return 504;
                default:
                    return 500;
            }
        }
    }
}
