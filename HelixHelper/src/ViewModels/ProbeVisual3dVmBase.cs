/*
 * Common base for probe view models, holding a display-name label, a collection of vector points
 * and a visibility flag, and raising property change notifications for binding. Text and Vectors
 * both return null while the probe is hidden, so toggling IsShown re-notifies them. Vector updates
 * reuse one Point3DCollection: it is detached from the property while being edited and reattached
 * afterward, so bindings see a change. After the first UpdateVectors the collection may not grow
 * until ReinitializeVectors is called again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using HelixHelper.Extensions;
using HelixToolkit.Wpf;
using GalriNor.Types.Calibration;
using System.Runtime.CompilerServices;
using System.Windows.Media.Media3D;

namespace HelixHelper.ViewModels
{
    public abstract class ProbeVisual3dVmBase : INotifyPropertyChanged, IProbeVisual3dVm, IVectorsVisual3dVm
    {
        /// <summary>
        /// Stays null when no display name is given, and UpdateName refuses to run in that case.
        /// </summary>
        private readonly BillboardTextItem[] _text;
        private Point3DCollection _vectors;
        /// <summary>
        /// Set by the first UpdateVectors and cleared by ReinitializeVectors; while it is set, the
        /// collection may only be overwritten in place.
        /// </summary>
        private bool _vectorsLocked;
        private bool _isShown = true;


        protected ProbeVisual3dVmBase(IDisplayCoordinatesMapper coordinatesMapper, string id, string displayName, int vectorCount)
        {
            CoordinatesMapper = coordinatesMapper ?? throw new ArgumentNullException(nameof(coordinatesMapper));
            Id = id;

            if (displayName != null)
                _text = new[]
                {
                    new BillboardTextItem
                    {
                        Text = displayName
                    }
                };

            // Runs before anything can subscribe, so the notification it raises has no listener.
            ReinitializeVectors(vectorCount);
        }


        public event PropertyChangedEventHandler PropertyChanged;


        protected IDisplayCoordinatesMapper CoordinatesMapper { get; }

        public string Id { get; }

        public virtual bool IsShown
        {
            get => _isShown;
            set
            {
                if (_isShown == value)
                    return;

                // Text and Vectors are notified as well because their getters depend on this flag.
                _isShown = value;
                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(Vectors));
                OnPropertyChanged();
            }
        }

        public IList<BillboardTextItem> Text => IsShown ? _text : null;

        public Point3DCollection Vectors
        {
            get => IsShown ? _vectors : null;
            private set
            {
                if (Equals(_vectors, value))
                    return;

                _vectors = value;
                OnPropertyChanged();
            }
        }


        public abstract Rect3D? GetBoundingBox();

        public abstract void SetCurrentZoom(double zoomValue);


        protected void UpdateName(string name)
        {
            if (_text == null)
                throw new InvalidOperationException(
                    "The initial name must be specified in the constructor in order to use this feature.");

            if (_text[0].Text == name)
                return;

            // The label object is changed in place, so the Text array reference does not change on
            // its own.
            _text[0].Text = name;

            // Forcing a refresh if the name is changed during the session
            if (IsShown)
            {
                // Hiding and then showing makes Text return null and then the array again, which
                // raises two notifications that make bindings read the new name.
                IsShown = false;
                IsShown = true;
            }
        }


        void IVectorsVisual3dVm.ReinitializeVectors(int numPoints)
            => ReinitializeVectors(numPoints);

        protected void ReinitializeVectors(int numPoints)
        {
            // Capacity is twice the point count. Zero or fewer points leaves no collection, and
            // every later update and clear then does nothing.
            Vectors = numPoints > 0 ? new Point3DCollection(numPoints * 2) : null;
            _vectorsLocked = false;
        }


        void IVectorsVisual3dVm.UpdateVectors(IEnumerable<Point3D> vectorPoints)
            => UpdateVectors(vectorPoints);

        protected void UpdateVectors(IEnumerable<Point3D> vectorPoints)
        {
            if (_vectors == null)
                return;

            var vectors = _vectors;

            // To be WPF-binding-friendly, we will swap the instances and modify the collection that we no longer use
            Vectors = null;

            var i = 0;
            foreach (var point in vectorPoints)
            {
                if (i < vectors.Count)
                {
                    // Reusing an existing point
                    vectors[i] = point;
                }
                else
                {
                    // Growth is allowed only on the first fill after reinitialization; a later
                    // call with more points than the collection holds throws.
                    if (_vectorsLocked)
                        throw new InvalidOperationException(
                           "Logic error - the size of Vectors collection is locked, adding more items is forbidden.");

                    // Adding more points if we don't have enough of them
                    vectors.Add(point);
                }

                i++;
            }

            // The remaining points will be ignored, but we keep them alive

            Vectors = vectors;
            // From here on the collection size is fixed, so later calls may supply at most as many
            // points as it now holds.
            _vectorsLocked = true;
        }


        void IVectorsVisual3dVm.ClearVectors()
            => ClearVectors();

        protected void ClearVectors()
        {
            if (_vectors == null)
                return;

            var vectors = _vectors;

            // To be WPF-binding-friendly, we will swap the instances and modify the collection that we no longer use
            Vectors = null;

            // Entries are set to the empty marker rather than removed, so neither the count nor
            // the lock changes.
            for (int i = 0; i < vectors.Count; i++)
                vectors[i] = Media3dExtensions.EmptyPoint;

            Vectors = vectors;
        }


        /// <summary>
        /// With no argument, the calling member's name is used as the property name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
