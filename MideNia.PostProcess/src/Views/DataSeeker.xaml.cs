/*
 * A WPF control for stepping through indexed data frames. Its dependency properties carry the
 * current index, the maximum index, a computation range, a timestamp and the playback commands and
 * speeds. CurrentIndex is moved by the control's own buttons and by four canvas skip
 * notifications, which are subscribed on Loaded and removed on Unloaded. Every skip or seek is
 * ignored unless CanSeek is true, and skips are clamped to 0..DataMaxIndex. IsPlaybackRunning
 * swaps which of the play and stop buttons is shown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Privenex.Infrastructure;
using MideNia.Common.Canvas.Notifications;
using PropertyChanged;

namespace MideNia.PostProcess.Views
{
    /// <summary>
    /// Interaction logic for DataSeeker.xaml
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class DataSeeker : UserControl
    {
        /// <summary>
        /// Each notification is paired with a handler method that OnUnloaded passes back to
        /// Unsubscribe, so the two methods must list the same four handlers to stay balanced.
        /// </summary>
        private void OnLoaded( object sender, RoutedEventArgs e ) {
            EventNotifier.SubscribeUi<CanvasSkipPrevImageNotification>(OnSkipPrevImage);
            EventNotifier.SubscribeUi<CanvasSkipNextImageNotification>(OnSkipNextImage);
            EventNotifier.SubscribeUi<CanvasLargeSkipPrevImageNotification>(OnCanvasLargeSkipPrevImage);
            EventNotifier.SubscribeUi<CanvasLargeSkipNextImageNotification>(OnLargeSkipNextImage);
        }

        private void OnUnloaded( object sender, RoutedEventArgs e ) {
            EventNotifier.Unsubscribe<CanvasSkipPrevImageNotification>(OnSkipPrevImage);
            EventNotifier.Unsubscribe<CanvasSkipNextImageNotification>(OnSkipNextImage);
            EventNotifier.Unsubscribe<CanvasLargeSkipPrevImageNotification>(OnCanvasLargeSkipPrevImage);
            EventNotifier.Unsubscribe<CanvasLargeSkipNextImageNotification>(OnLargeSkipNextImage);
        }

        /// <summary>
        /// Because the property binds two-way by default, an index changed here by a skip or seek
        /// is written back to the bound source without the binding declaring Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty CurrentIndexProperty = DependencyProperty.Register("CurrentIndex", typeof( int ), typeof( DataSeeker ), new FrameworkPropertyMetadata(0) { BindsTwoWayByDefault = true });

        /// <summary>
        /// Gets or sets the current data index.
        /// </summary>
        public int CurrentIndex
        {
            get => (int)GetValue( CurrentIndexProperty );
            set => SetValue( CurrentIndexProperty, value );
        }

        /// <summary>
        /// The upper clamp for forward skips, with a default of 10; it binds one-way by default, so
        /// the control only reads it.
        /// </summary>
        public static readonly DependencyProperty DataMaxIndexProperty =
            DependencyProperty.Register( "DataMaxIndex", typeof( int ), typeof( DataSeeker ), new PropertyMetadata(10) );

        public int DataMaxIndex {
            get => (int)GetValue( DataMaxIndexProperty );
            set => SetValue( DataMaxIndexProperty, value );
        }
        
        
        // Computation start & end index

        /// <summary>
        /// ComputationRangeStartIndex
        /// </summary>
        public static readonly DependencyProperty ComputationRangeStartIndexProperty =
            DependencyProperty.Register("ComputationRangeStartIndex", typeof(int), typeof(DataSeeker), new PropertyMetadata(0));

        /// <summary>
        /// The target of the seek-to-start button, with a default of 0; that seek does not clamp it
        /// against 0 or DataMaxIndex.
        /// </summary>
        public int ComputationRangeStartIndex {
            get => (int)GetValue(ComputationRangeStartIndexProperty);
            set => SetValue(ComputationRangeStartIndexProperty, value);
        }

        /// <summary>
        /// ComputationRangeEndIndex
        /// </summary>
        public static readonly DependencyProperty ComputationRangeEndIndexProperty =
            DependencyProperty.Register("ComputationRangeEndIndex", typeof(int), typeof(DataSeeker), new PropertyMetadata(10));

        /// <summary>
        /// The target of the seek-to-end button, with a default of 10; it is assigned to
        /// CurrentIndex without a clamp against DataMaxIndex.
        /// </summary>
        public int ComputationRangeEndIndex {
            get => (int)GetValue(ComputationRangeEndIndexProperty);
            set => SetValue(ComputationRangeEndIndexProperty, value);
        }

        /// <summary>
        /// IsComputationRangeSettable
        /// </summary>
        public static readonly DependencyProperty IsComputationRangeSettableProperty =
            DependencyProperty.Register("IsComputationRangeSettable", typeof(bool), typeof(DataSeeker), new PropertyMetadata());

        /// <summary>
        /// No default is given in the metadata, so the value starts as false, the default for bool.
        /// </summary>
        public bool IsComputationRangeSettable {
            get => (bool)GetValue(IsComputationRangeSettableProperty);
            set => SetValue(IsComputationRangeSettableProperty, value);
        }
        

        public static readonly DependencyProperty TimestampProperty =
            DependencyProperty.Register( "Timestamp", typeof( double ), typeof( DataSeeker ), new PropertyMetadata(0.0) );
        
        public double Timestamp {
            get => (double)GetValue( TimestampProperty );
            set => SetValue( TimestampProperty, value );
        }

        public static readonly DependencyProperty StartPlaybackCommandProperty = DependencyProperty.Register(
            "StartPlaybackCommand", typeof (ICommand), typeof (DataSeeker), new PropertyMetadata(default(ICommand)));

        public ICommand StartPlaybackCommand
        {
            get { return (ICommand) GetValue(StartPlaybackCommandProperty); }
            set { SetValue(StartPlaybackCommandProperty, value); }
        }
        

        public static readonly DependencyProperty SetComputationRangeStartCommandProperty =
            DependencyProperty.Register("SetComputationRangeStartCommand", typeof(ICommand), typeof(DataSeeker), new PropertyMetadata(default(ICommand)));

        public ICommand SetComputationRangeStartCommand {
            get => (ICommand)GetValue(SetComputationRangeStartCommandProperty);
            set => SetValue(SetComputationRangeStartCommandProperty, value);
        }

        public static readonly DependencyProperty SetComputationRangeEndCommandProperty =
            DependencyProperty.Register("SetComputationRangeEndCommand", typeof(ICommand), typeof(DataSeeker), new PropertyMetadata(default(ICommand)));

        public ICommand SetComputationRangeEndCommand {
            get => (ICommand)GetValue(SetComputationRangeEndCommandProperty);
            set => SetValue(SetComputationRangeEndCommandProperty, value);
        }

        public static readonly DependencyProperty StopPlaybackCommandProperty = DependencyProperty.Register(
            "StopPlaybackCommand", typeof (ICommand), typeof (DataSeeker), new PropertyMetadata(default(ICommand)));

        public ICommand StopPlaybackCommand
        {
            get { return (ICommand) GetValue(StopPlaybackCommandProperty); }
            set { SetValue(StopPlaybackCommandProperty, value); }
        }

        /// <summary>
        /// Two-way by default with a starting value of 0.0, so the speed chosen in the control is
        /// written back to the bound source.
        /// </summary>
        public static readonly DependencyProperty SelectedPlaybackSpeedProperty =
            DependencyProperty.Register( "SelectedPlaybackSpeed", typeof( double ), typeof( DataSeeker ), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault) );

        public double SelectedPlaybackSpeed {
            get => (double)GetValue( SelectedPlaybackSpeedProperty );
            set => SetValue( SelectedPlaybackSpeedProperty, value );
        }

        public static readonly DependencyProperty AvailablePlaybackSpeedsProperty =
            DependencyProperty.Register( "AvailablePlaybackSpeeds", typeof( IEnumerable<double> ), typeof( DataSeeker ), new PropertyMetadata(default(IEnumerable<double>)) );

        public IEnumerable<double> AvailablePlaybackSpeeds {
            get => (IEnumerable<double>)GetValue( AvailablePlaybackSpeedsProperty );
            set => SetValue( AvailablePlaybackSpeedsProperty, value );
        }
        
        
        /// <summary>
        /// Starts as true and binds two-way by default, unlike ReverseDirection, which has plain
        /// metadata.
        /// </summary>
        public static readonly DependencyProperty RepeatPlaybackProperty = DependencyProperty.Register( "RepeatPlayback", typeof (bool), typeof (DataSeeker), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool RepeatPlayback
        {
            get { return (bool) GetValue(RepeatPlaybackProperty); }
            set { SetValue(RepeatPlaybackProperty, value); }
        }
        
        public static readonly DependencyProperty ReverseDirectionProperty = DependencyProperty.Register(
            "ReverseDirection", typeof (bool), typeof (DataSeeker), new FrameworkPropertyMetadata(false));

        public bool ReverseDirection
        {
            get { return (bool) GetValue(ReverseDirectionProperty); }
            set { SetValue(ReverseDirectionProperty, value); }
        }
            
        /// <summary>
        /// Registered without metadata, so the value is null until a binding or setter supplies a
        /// command.
        /// </summary>
        public static readonly DependencyProperty ReverseDirectionCommandProperty = 
            DependencyProperty.Register("ReverseDirectionCommand", typeof (ICommand), typeof (DataSeeker));


        public ICommand ReverseDirectionCommand
        {
            get { return (ICommand) GetValue(ReverseDirectionCommandProperty); }
            set { SetValue(ReverseDirectionCommandProperty, value); }
        }
        
        public static readonly DependencyProperty CanReverseDirectionProperty =
            DependencyProperty.Register( "CanReverseDirection", typeof( bool ), typeof( DataSeeker ), new FrameworkPropertyMetadata(false) );

        public bool CanReverseDirection
        {
            get { return (bool) GetValue(CanReverseDirectionProperty); }
            set { SetValue(CanReverseDirectionProperty, value); }
        }
        
        
        #region CanSeek

        /// <summary>
        /// User interaction.
        /// </summary>
        public static readonly DependencyProperty CanSeekProperty =
            DependencyProperty.Register("CanSeek", typeof(bool), typeof(DataSeeker), new PropertyMetadata(false));

        /// <summary>
        /// Gets/sets whether the user may seek.
        /// </summary>
        public bool CanSeek
        {
            get { return (bool)GetValue(CanSeekProperty); }
            set { SetValue(CanSeekProperty, value); }
        }

        public static readonly DependencyProperty IsInfoLabelVisibleProperty = DependencyProperty.Register(
            "IsInfoLabelVisible", typeof (bool), typeof (DataSeeker), new PropertyMetadata(false));

        public bool IsInfoLabelVisible
        {
            get { return (bool) GetValue(IsInfoLabelVisibleProperty); }
            set { SetValue(IsInfoLabelVisibleProperty, value); }
        }
        
        #endregion

        
        #region IsPlaybackRunning

        /// <summary>
        /// The change callback keeps the play and stop buttons in step with this flag.
        /// </summary>
        public static readonly DependencyProperty IsPlaybackRunningProperty = DependencyProperty.Register(
            "IsPlaybackRunning", typeof (bool), typeof (DataSeeker), new PropertyMetadata(default (bool), IsPlaybackRunningChanged));

        public bool IsPlaybackRunning
        {
            get { return (bool) GetValue(IsPlaybackRunningProperty); }
            set { SetValue(IsPlaybackRunningProperty, value); }
        }

        /// <summary>
        /// The callback fires only when the value changes, so the starting state (false) depends on
        /// the button visibilities set in the XAML. For example, true collapses PlayButton and
        /// shows StopButton. Collapsed rather than Hidden means the hidden button takes no layout
        /// space.
        /// </summary>
        private static void IsPlaybackRunningChanged( DependencyObject d, DependencyPropertyChangedEventArgs e ) {
            DataSeeker playbackView = (DataSeeker) d;
            playbackView.PlayButton.Visibility = (bool) e.NewValue ? Visibility.Collapsed : Visibility.Visible;
            playbackView.StopButton.Visibility = (bool) e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }
        
        #endregion


        #region coda

        /// <summary>
        /// InitializeComponent creates the named elements (Slider, PlayButton, StopButton) that the
        /// handlers and the change callback use.
        /// </summary>
        public DataSeeker() {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #endregion

        #region slots

        /// <summary>
        /// The button clicks reuse the notification handlers and pass null, which is harmless
        /// because the handlers never read their argument.
        /// </summary>
        private void SkipNextImageBtn_OnClick( object sender, RoutedEventArgs e ) {
            OnSkipNextImage(null);
        }

        private void SkipPrevImageBtn_OnClick( object sender, RoutedEventArgs e ) {
            OnSkipPrevImage(null);
        }

        /// <summary>
        /// The step is the Slider's SmallChange truncated to int, and the result is floored at 0.
        /// For example, with CurrentIndex 3 and SmallChange 5, the result is Max(-2, 0) = 0, and a
        /// SmallChange of 1.5 steps by 1.
        /// </summary>
        private void OnSkipPrevImage( CanvasSkipPrevImageNotification ntx ) {
            if (CanSeek)
                CurrentIndex = Math.Max(CurrentIndex - (int)Slider.SmallChange, 0);
        }

        /// <summary>
        /// The step is capped at DataMaxIndex. For example, with CurrentIndex 8, SmallChange 5 and
        /// DataMaxIndex 10, the result is Min(13, 10) = 10.
        /// </summary>
        private void OnSkipNextImage( CanvasSkipNextImageNotification ntx ) {
            if( CanSeek )
                CurrentIndex = Math.Min(CurrentIndex + (int)Slider.SmallChange, DataMaxIndex);
        }

        /// <summary>
        /// Same as the small skip, but stepping by the Slider's LargeChange. For example, with
        /// CurrentIndex 2, LargeChange 10 and DataMaxIndex 10, the result is Min(10, 12) = 10.
        /// </summary>
        private void OnLargeSkipNextImage( CanvasLargeSkipNextImageNotification ntx ) {
            if( CanSeek )
                CurrentIndex = Math.Min(DataMaxIndex, CurrentIndex + (int)Slider.LargeChange);
        }

        /// <summary>
        /// The backward large step is floored at 0. For example, with CurrentIndex 4 and
        /// LargeChange 10, the result is Max(0, -6) = 0.
        /// </summary>
        private void OnCanvasLargeSkipPrevImage( CanvasLargeSkipPrevImageNotification ntx ) {
            if (CanSeek)
                CurrentIndex = Math.Max(0, CurrentIndex - (int)Slider.LargeChange);
        }

        #endregion

        /// <summary>
        /// Jumps to the start of the computation range rather than to index 0, and is ignored when
        /// seeking is disabled.
        /// </summary>
        private void SeekToStartBtn_OnClick( object sender, RoutedEventArgs e )
        {
            if(CanSeek)
                CurrentIndex = ComputationRangeStartIndex;
        }

        /// <summary>
        /// Jumps to the end of the computation range rather than to DataMaxIndex; the value is
        /// taken as is, without clamping.
        /// </summary>
        private void SeekToEndBtn_OnClick( object sender, RoutedEventArgs e )
        {
            if (CanSeek)
                CurrentIndex = ComputationRangeEndIndex;
        }
    }
}
