using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Measurement.Dtos;
using SharpAvi.Codecs;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Common.Dialogs.ViewModels;

/// <summary>
///     View-модель базового диалога для настройки параметров экспорта видео с цветовой сегментацией.
/// </summary>
public abstract class ColoredVideoExportOptionsDialogViewModelBase: VideoExportOptionsDialogViewModelBase
{
	/// <summary>
	///     Создает новый экземпляр класса <see cref="ColoredVideoExportOptionsDialogViewModelBase" />.
	/// </summary>
	/// <param name="dialogService">Сервис работы с диалоговыми окнами.</param>
	protected ColoredVideoExportOptionsDialogViewModelBase(IDialogService dialogService): base(dialogService)
	{
		// Every value of the enum starts out offered; entries are only ever removed below, never
		// added.
		var encoders = Enum.GetValues(typeof(VideoEncoderDto)).Cast<VideoEncoderDto>()
			.ToDictionary(item => item, item => item.GetDescription());

		var mpeg4VcmVideoIsSupported = Mpeg4VcmVideoEncoder.IsSupported();
		var codecs = Mpeg4VcmVideoEncoder.GetAvailableCodecs().ToDictionary(item => item.Codec.ToString(), item => item.Name);

		// The VCM encoder is hidden when the platform reports it unsupported or when no codec is
		// installed, since choosing it would leave nothing to encode with.
		if (!mpeg4VcmVideoIsSupported || codecs.Count == 0)
		{
			encoders.Remove(VideoEncoderDto.Mpeg4);
		}

		AvailableEncoders = encoders;
		AvailableCodecs = codecs;

		// Preselects the first installed codec so the VCM path never starts with a null codec;
		// with no codecs the selection stays null.
		if (codecs.Any())
			SelectedCodec = codecs.Keys.First();
	}

	/// <summary>
	///     Получает список кодировщиков.
	/// </summary>
	public IReadOnlyDictionary<VideoEncoderDto, string> AvailableEncoders { get; }

	/// <summary>
	///     Получает или задает выбранный кодировщик.
	/// </summary>
	public VideoEncoderDto SelectedEncoder
	{
		get => _selectedEncoder;
		set
		{
			if (_selectedEncoder == value)
				return;

			_selectedEncoder = value;
			// Codec selection availability depends on the encoder, so bindings on it are refreshed
			// together with the encoder itself.
			OnPropertyChanged(nameof(IsCodecSelectionEnabled));
			OnPropertyChanged(nameof(SelectedEncoder));
		}
	}

	/// <summary>
	///     Определяет, включен ли выбор кодека.
	/// </summary>
	public bool IsCodecSelectionEnabled => SelectedEncoder == VideoEncoderDto.Mpeg4 && AvailableCodecs.Any();

	/// <inheritdoc />
	public override IReadOnlyDictionary<string, string> AvailableCodecs { get; }

	/// <summary>
	/// Starts on MotionJpeg, which is never removed from the encoders, so the default is always
	/// offered.
	/// </summary>
	private VideoEncoderDto _selectedEncoder = VideoEncoderDto.MotionJpeg;
}
