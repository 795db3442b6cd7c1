/*
 * Gathers a fixed number of images from each selected camera of a camera group into one batch.
 * WaitForImagesAsync resolves the camera ids to group indexes, turns on the group's test mode,
 * sets up one inner list per camera, subscribes to NewImage and then waits on a completion source.
 * Each event appends the image at every selected index and counts one step. When the count reaches
 * the required number, the handler completes the source. The buffer is shared by both sides under
 * _imageBufferLock. On success it passes to the caller; in every other case the finally block
 * disposes it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CameraLibrary.Common.ImageSource;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using Nito.AsyncEx;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Domain.Cameras;

namespace Privenex.Application.Cameras.Services
{
    /// <inheritdoc /> 
    public class ImageBatchCollector : IImageBatchCollector
    {
        private readonly ICameraGroupManager _cameraGroupManager;
        
        /// <summary>
        /// These are the group indexes of the requested cameras, in request order. The value is
        /// null when no collection is running, and the handler checks for that.
        /// </summary>
        private int[] _cameraIndexes;
        private int _requiredCount;
        /// <summary>
        /// The number of events collected so far. Only the handler increments it.
        /// </summary>
        private int _collectedCount;
        
        /// <summary>
        /// Holds one inner list per requested camera, in the same order as _cameraIndexes. While it
        /// is non-null, a collection counts as active.
        /// </summary>
        private DisposableList<DisposableList<CameraImageB>> _imageBuffer;
        private TaskCompletionSource<bool> _readyTcs;
        private readonly object _imageBufferLock = new object();

        /// <inheritdoc /> 
        public ImageBatchCollector(ICameraGroupManager cameraGroupManager)
        {
            _cameraGroupManager = cameraGroupManager;
        }

        /// <inheritdoc /> 
        public async Task<DisposableList<DisposableList<CameraImageB>>> WaitForImagesAsync(IReadOnlyList<string> cameraIds, int requiredCount, CancellationToken ct)
        {
            if (cameraIds.Count == 0)
            {
                throw new ArgumentException("At least one camera is required.", nameof(cameraIds));
            }

            if (requiredCount < 2)
            {
                throw new ArgumentException("At least two images are required to form a batch.", nameof(requiredCount));
            }

            // A second call on the same instance is rejected while the first still holds the
            // buffer.
            if (_imageBuffer != null)
            {
                throw new InvalidOperationException("Already collecting images.");
            }

            _cameraIndexes = _cameraGroupManager.GetCameraIndexes(cameraIds);
            _requiredCount = requiredCount;
            // Test mode is switched on before subscribing, and the finally block switches it off
            // again.
            _cameraGroupManager.EnableTest();

            try
            {
                // Initialize buffer
                _collectedCount = 0;
                lock (_imageBufferLock)
                {
                    _imageBuffer = new DisposableList<DisposableList<CameraImageB>>(_cameraIndexes.Length);
                    for (int i = 0; i < _cameraIndexes.Length; i++)
                    {
                        _imageBuffer.Add(new DisposableList<CameraImageB>(_requiredCount));
                    }
                }

                // Result waiting
                TaskCompletionSource<bool> readyTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                // The source is stored before the handler is subscribed, so the event that reaches
                // the required count can always complete it.
                _readyTcs = readyTcs;
                _cameraGroupManager.NewImage += MultiImageSourceOnNewImage;
                try
                {
                    // If the token is cancelled before enough events arrive, the method returns
                    // null, and the finally block disposes the images gathered so far. For
                    // example, with requiredCount 3, two events followed by a cancel leave two
                    // images per camera, and these are disposed.
                    await readyTcs.Task.WaitAsync(ct).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    // Not enough images (interrupted by cancelling the image arrival)
                    return null;
                }

                // Hand over the collected images
                DisposableList<DisposableList<CameraImageB>> imageBatches;
                lock (_imageBufferLock)
                {
                    // The buffer is swapped to null under the lock. This stops the handler from
                    // adding more images, and it keeps the finally block from disposing the batch
                    // that was handed over.
                    imageBatches = _imageBuffer;
                    _imageBuffer = null;
                }
                return imageBatches;
            }
            finally
            {
                // The handler is removed after test mode is switched off.
                _cameraGroupManager.DisableTest();
                _cameraGroupManager.NewImage -= MultiImageSourceOnNewImage;

                lock (_imageBufferLock)
                {
                    if (_imageBuffer != null)
                    {
                        // The inner lists are disposed one by one. This only happens when the
                        // buffer was not handed over, that is, on cancellation or on an exception.
                        foreach (var buffer in _imageBuffer)
                        {
                            buffer.Dispose();
                        }

                        _imageBuffer = null;
                    }
                }
                
                _cameraIndexes = null;
                _readyTcs = null;
            }
        }

        /// <summary>
        /// Each call adds one image per selected camera, taken from the event's full image array at
        /// that camera's group index.
        /// </summary>
        private void MultiImageSourceOnNewImage(object sender, MultiCameraImageEventArgs args)
        {
            // Do not capture more images than needed
            if (_collectedCount >= _requiredCount)
            {
                return;
            }

            // Ignore images when not collecting
            if (_cameraIndexes == null)
            {
                return;
            }

            // Collect assigned images
            lock (_imageBufferLock)
            {
                if (_imageBuffer == null)
                {
                    return;
                }

                for (int i = 0; i < _cameraIndexes.Length; i++)
                {
                    // Retain gives the buffer its own reference to each image taken from the event
                    // arguments.
                    _imageBuffer[i].Add(args.Images[_cameraIndexes[i]].Retain());
                }
            }
            _collectedCount++;

            // Were all needed images collected?
            if (_collectedCount == _requiredCount)
            {
                // With requiredCount 2, the second event raises the count to 2 and completes the
                // wait. Any later events return at the first check.
                _readyTcs?.TrySetResult(true);
            }
        }
    }
}
