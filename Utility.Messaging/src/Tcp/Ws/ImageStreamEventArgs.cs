/*
 * Event data carrying one encoded image as an ArraySegment, which refers to the sender's array
 * rather than a copy.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Utility.Messaging.Tcp.Ws
{
    public class ImageStreamEventArgs : EventArgs
    {
        public ArraySegment<byte> EncodedImage { get; }

        public ImageStreamEventArgs(ArraySegment<byte> encodedImage)
        {
            EncodedImage = encodedImage;
        }
    }
}
