using System;

namespace Privenex.Application.Requests.Cameras.Dtos
{
    /// <summary>
    /// Flags: each camera type is a distinct power of two, so types can be combined with bitwise
    /// OR.
    /// </summary>
    [Flags]
    public enum CameraTypesDto
    {
        /// <summary> 1, A USB connected web camera or webcam. The handling is application specific.
        /// E.g. for the Sqimage Client application, images are taken from the camera one by one.
        /// They are used one by one as they are taken. This enables online evaluations. Filtering is not possible for this camera type. </summary>
        WebCamera = 1,

        /// <summary> 2, A GigE camera from Flir. Can be applied in laser tracking setups. </summary>
        FlirCamera = 2,

        /// <summary> 4, A GigE camera from Allied Vision GmbH, Germany. Can be applied in laser tracking setups. </summary>
        AvtCamera = 4,

        /// <summary> 8, A GigE camera manufactured by Basler. There are two generation of GigE cameras with different feature sets: Legacy and v2. 
        /// Can be applied in laser tracking setups. </summary>
        BaslerCamera = 8,

        /// <summary> 16, A camera by XIMEA. </summary>
        XimeaCamera = 16,

        /// <summary> 32, A camera by Daheng. </summary>
        DahengCamera = 32,

        /// <summary> 64, A camera by Ids manufactured by that companys uEyeAPI. </summary>
        IdsUEyeCamera = 64,

        /// <summary> 128, A camera by Ids manufactured by that companys uPeakAPI. </summary>
        IdsPeakCamera = 128,

        /// <summary>
        /// 256; a new value must take the next free power of two to keep the flags distinct.
        /// </summary>
        DynaColorCamera = 256,

        /// <summary> 512, A frame grabber by Sapera SDK. </summary>
        SaperaFrameGrabber = 512,

        /// <summary>
        /// 1024.
        /// </summary>
        ISpeed7 = 1024,

        /// <summary> 2048, A camera by HikRobot. </summary>
        HikrobotCamera = 2048,

        /// <summary> 4096, A high speed camera by Vision Research Phantom. </summary>
        PhantomCamera = 4096,

        /// <summary> 8192, A high speed camera by Photron. </summary>
        PhotronCamera = 8192,

        /// <summary> 16384, A high speed camera by PELVEVO. </summary>
        PelvevoCamera = 16384
    }
}
