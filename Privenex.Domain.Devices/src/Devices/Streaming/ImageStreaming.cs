/*
 * Runs a background loop that periodically takes the latest camera images, optionally downsamples
 * them, encodes them as JPEG and pushes them to the clients of per-camera message distributors.
 * TryStartImageStreaming stores the options and launches the loop task with a fresh cancellation
 * source. TryStopImageStreaming cancels that task, waits for it and clears the shared state so
 * streaming can start again. The stored options also drive GetImageScaleFactor.
 */
using Privenex.Domain.Common;
using Utility.Messaging.Tcp.Ws;
using GalriNor.Common.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.Messaging.Tcp;
using Utils.Logger;
using Privenex.Domain.Devices.Configurations;

namespace Privenex.Domain.Devices.Devices.Streaming
{
    /// <summary>
    /// Manages continuous grabbing and image streaming over tcp.
    /// </summary>
    public class ImageStreaming
    {
        /// <summary>
        /// The app is resolved lazily, at the moment streaming starts.
        /// </summary>
        private readonly Func<IDomainApp> _app;

        /// <summary>
        /// Non-null while a loop is active. Its presence is what blocks a second start.
        /// </summary>
        private CancellationTokenSource? _serverImageStreamingCts;
        private Task? _streamingLoopTask;

        /// <summary>
        /// Logger for event logging and error reporting.
        /// </summary>
        public ILogger Log { get; }

        /// <summary>
        /// Image streaming options.
        /// </summary>
        public ImageStreamingOptions? Options { get; private set; }

        /// <summary>
        /// Initializes new instance of <see cref="ImageStreaming"/>
        /// </summary>
        public ImageStreaming(Func<IDomainApp> domainApp, ILogger logger)
        {
            _app = domainApp ?? throw new ArgumentNullException(nameof(domainApp));
            Log = logger ?? throw new ArgumentNullException(nameof(logger));
        }


        internal double GetImageScaleFactor()
        {
            // Each decimation level halves both dimensions, so level 2 gives 1 / 2² = 0.25. With
            // no options the factor is 1.
            return 1.0 / Math.Pow(2, Options?.DecimationLevel ?? 0);
        }

        /// <summary>
        /// Starts background image streaming on web socket.
        /// </summary>
        /// <param name="server">Tcp message server.</param>
        /// <param name="options">Image streaming options.</param>
        /// <exception cref="InvalidOperationException">When streaming is already running.</exception>
        public void TryStartImageStreaming(TcpMessageServer server, ImageStreamingOptions options)
        {
            // Options are stored before the checks, so the scale factor reflects them even when no
            // loop is launched.
            Options = options;
            if (server.MessageDistributors == null)
            {
                return;
            }
            if (options == null)
            {
                Log.Warn($"WebSocket image streaming requested, but the format is unknown. " +
                                $"Use the UI for configuration.");
                return;
            }

            if (_serverImageStreamingCts != null)
            {
                throw new InvalidOperationException("Image streaming loop already active.");
            }

            _serverImageStreamingCts = new CancellationTokenSource();

            // The task is kept rather than awaited. Any exception it throws surfaces only when
            // TryStopImageStreaming awaits it.
            _streamingLoopTask = StreamImagesOnServerAsync(
                _app(),
                options,
                server.MessageDistributors,
                _serverImageStreamingCts.Token
            );
        }

        /// <summary>
        /// Cancels any image streaming.
        /// </summary>
        public async Task TryStopImageStreaming()
        {
            // Safe to call when nothing is running, because every field access is
            // null-conditional.
            _serverImageStreamingCts?.Cancel();

            try
            {
                if (_streamingLoopTask != null)
                {
                    await _streamingLoopTask.ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // This is the normal outcome when cancellation interrupts the loop's delay.
                Log.Info("Image streaming cancelled.");
            }
            catch (Exception e)
            {
                Log.Error("Unexpected error when stopping streaming:", e);
            }
            finally
            {
                // State is cleared whatever the loop's outcome, so a new start is always allowed
                // afterwards.
                _serverImageStreamingCts?.Dispose();
                _serverImageStreamingCts = null;
                _streamingLoopTask = null;
                Options = null;
            }
        }

        private async Task StreamImagesOnServerAsync(
            IDomainApp app,
            ImageStreamingOptions options,
            IMessageDistributorCollection distributors,
            CancellationToken ct)
        {
            // An Fps of 0 ends the task immediately, without logging a start.
            if (options.Fps == 0)
            {
                return;
            }

            // Integer division. For example, 30 fps gives 33 ms, while 200 fps gives 5 ms, which
            // is raised to the 10 ms floor.
            var delayMs = Math.Max(1000 / options.Fps, 10);
            // The encode buffer is reused across frames and only ever grows.
            var buffer = new byte[0x1000];
            var outputFormat = new JpegFormat { Quality = options.JpegQuality };
            
            Log.Info("Image streaming started.");

            while (!ct.IsCancellationRequested)
            {
                // Cancellation during the delay throws OperationCanceledException out of the loop,
                // so "ended" is logged only when the check below exits it.
                await Task.Delay(delayMs, ct).ConfigureAwait(false);
                if (ct.IsCancellationRequested)
                {
                    break;
                }

                // The images are disposed at the end of each iteration.
                using var images = app.CameraManager?.GetLastImages();
                if (images == null)
                {
                    continue;
                }

                // At most 16 cameras are streamed. Image i goes to distributor i.
                var count = Math.Min(images.Count, 16);
                for (var i = 0; i < count; i++)
                {
                    var distributor = distributors.Get(i);
                    // Cameras with no connected clients are skipped before any pyramid or encoding
                    // work.
                    if (distributor.Count == 0)
                    {
                        continue;
                    }

                    var image = images[i].Image;
                    
                    using var pyramid = GridCvOperations.PyrDown(image, options.DecimationLevel);
                    // Level 0 streams the original image, while level n uses pyramid entry n-1.
                    var grid = options.DecimationLevel == 0 ? image : pyramid[options.DecimationLevel - 1];
                        
                    // Growing to the estimated maximum encoded size before encoding keeps the
                    // encoder within the buffer.
                    var maxSize = GrayscaleImageEncoder.EstimateMaxBufferSize(grid.Width, grid.Height, outputFormat);
                    if (buffer.Length < maxSize)
                    {
                        buffer = new byte[maxSize];
                    }

                    var encodedSize = GrayscaleImageEncoder.Encode(grid.GetData(), grid.Width, grid.Height, outputFormat, buffer);
                    // Only the encoded bytes are sent, not the whole buffer.
                    var arraySegment = new ArraySegment<byte>(buffer, 0, encodedSize);
                    await distributor.SendToAllAsync(arraySegment, ct).ConfigureAwait(false);
                }
            }
            
            Log.Info("Image streaming ended.");
        }
    }
}
