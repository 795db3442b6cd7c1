/*
 * Maps a URL path to an EndPointType and a camera number, and maps an EndPointType back to a path.
 * ParsePath strips leading slashes, splits on '/', chooses the type from the first segment and
 * reads the camera number from the second. EndPointTypeToPath builds the forms ParsePath
 * recognizes, without a leading slash.
 */
using System;

namespace Utility.Messaging.Utilities
{
    internal static class EndPointParser
    {
        #region Constants

        private const string FaviconResource = "favicon.ico";
        private const string CmdEndPoint = "cmd";
        private const string CamEndPoint = "cam";

        #endregion

        #region Methods

        public static EndPointType ParsePath(string path, out int cameraId)
        {
            int ParseIntOrZero(string s)
            {
                return int.TryParse(s, out int n) ? n : 0;
            }

            if (path == null)
                throw new ArgumentNullException(nameof(path));

            string[] uri = path.TrimStart('/').Split('/');

            // The second segment is read for every type, not only cameras: "/cam/3" gives 3,
            // "/cam/x" and "/cam" give 0, and "/cmd/5" also yields 5.
            cameraId = uri.Length >= 2 ? ParseIntOrZero(uri[1]) : 0;

            switch (uri[0])
            {
                case CmdEndPoint:
                    return EndPointType.Cmd;
                case CamEndPoint:
                    return EndPointType.Cam;
                case FaviconResource:
                    return EndPointType.Favicon;
                // A path of "" or "/" trims to "", and Split then returns a single empty segment,
                // so the root maps to Base.
                case "":
                    return EndPointType.Base;
            }

            return EndPointType.Unknown;
        }

        public static string EndPointTypeToPath(EndPointType endPoint, int camNo)
        {
            switch (endPoint)
            {
                case EndPointType.Cmd:
                    return CmdEndPoint;
                case EndPointType.Cam:
                    // Produces "cam/" plus the number, for example "cam/2", which ParsePath reads
                    // back as Cam with camera 2.
                    return CamEndPoint + "/" + camNo;
                case EndPointType.Favicon:
                    return FaviconResource;
                case EndPointType.Base:
                    return "";
                case EndPointType.Unknown:
                    throw new NotSupportedException($"{EndPointType.Unknown} is not supported.");
                default:
                    throw new ArgumentOutOfRangeException(nameof(endPoint), endPoint, null);
            }
        }

        #endregion
    }
}
