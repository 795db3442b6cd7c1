/*
 * Request that sets a window's left, top, width and height, answered with the same message type.
 * It is sent as !WindowPos(left, top, width, height). Parsing splits the line into numeric tokens
 * to rebuild the four integers.
 */
using System;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.PixConnect
{
    [PublicAPI]
    public class PixConnectSetWindowPosition : IRequest<PixConnectSetWindowPosition>
    {
        internal const string MessagePrefix = "!WindowPos";

        /// <summary>
        /// Splits on runs of characters that are neither digits nor minus signs, so negative
        /// coordinates keep their sign.
        /// </summary>
        private static readonly Regex SplitterRegex = new Regex(@"[^\d-]+");

        // ReSharper disable once UnusedMember.Local
        private PixConnectSetWindowPosition()
            : this(0, 0, 0, 0)
        {
        }

        public PixConnectSetWindowPosition(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public int Left { get; }
        public int Top { get; }
        public int Width { get; }
        public int Height { get; }

        [Pure]
        internal string ToSerializedString()
        {
            // Example: (10, 20, 640, 480) gives "!WindowPos(10, 20, 640, 480)".
            return $"{MessagePrefix}({this.Left}, {this.Top}, {this.Width}, {this.Height})";
        }

        internal static PixConnectSetWindowPosition? TryCreateFromMessageString([NotNull] string messageString)
        {
            // Example: "!WindowPos(10, -20, 640, 480)" splits into "", "10", "-20", "640", "480",
            // "". The text before the first digit and the closing bracket leave empty tokens at
            // both ends, so the four numbers sit at indexes 1 to 4.
            var tokens = SplitterRegex.Split(messageString);
            if (tokens.Length < 5)
                return null;

            // int.Parse throws rather than returning null when a token is not a whole number, such
            // as a lone minus sign, or does not fit in an int.
            var left = int.Parse(tokens[1]);
            var top = int.Parse(tokens[2]);
            var width = int.Parse(tokens[3]);
            var height = int.Parse(tokens[4]);

            return new PixConnectSetWindowPosition(left, top, width, height);
        }

        internal bool IsEqual([NotNull] PixConnectSetWindowPosition otherValue)
        {
            if (otherValue == null)
                throw new ArgumentNullException(nameof(otherValue));

            return this.Left == otherValue.Left && this.Top == otherValue.Top && this.Width == otherValue.Width && this.Height == otherValue.Height;
        }
    }
}
