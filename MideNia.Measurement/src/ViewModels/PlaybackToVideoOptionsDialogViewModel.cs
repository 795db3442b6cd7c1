/*
 * Holds the options of a playback-to-video export dialog, with an output frame rate defaulting to
 * 30 and a map of codec codes to display labels in which the first listed code is preselected.
 */
using MideNia.Common.Dialogs.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Resources;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Measurement.ViewModels
{
	public class PlaybackToVideoOptionsDialogViewModel : VideoExportOptionsDialogViewModelBase
	{
		#region Properties
		private int _framesPerSecond = 30;

		/// <summary>
		/// FPS of the output video.
		/// </summary>
		public int FramesPerSecond
		{
			get => _framesPerSecond;
			set
			{
				// Returning early on an equal value avoids a needless change notification.
				if (_framesPerSecond == value)
					return;

				_framesPerSecond = value;
				OnPropertyChanged(nameof(FramesPerSecond));
			}
		}

		/// <inheritdoc />
		public override IReadOnlyDictionary<string, string> AvailableCodecs { get; }

		#endregion

		#region Constructors
		/// <inheritdoc />
		public PlaybackToVideoOptionsDialogViewModel(IDialogService dialogService, IReadOnlyList<string> availableCodecs)
			: base(dialogService)
		{
			// An empty list is rejected because the constructor preselects the first entry.
			if (availableCodecs.Count == 0)
				throw new ArgumentException("At least one codec needs to be available!", nameof(availableCodecs));

			// Each code is its own label, except the four-null-character code, which is labelled
			// with Strings.Uncompressed. Duplicate codes make ToDictionary throw.
			AvailableCodecs = availableCodecs.ToDictionary(fourCc => fourCc, fourCc => fourCc == "\0\0\0\0" ? Strings.Uncompressed : fourCc);

			// Set default.
			SelectedCodec = availableCodecs[0];
		}
		#endregion
	}
}
