/*
 * Checks the global settings groups (general, camera, tracking and calibration) through the
 * mediator: read, change, read back, reset. Tracking and calibration values are changed relative
 * to what was read, so the tests do not depend on the stored defaults. One test also moves the
 * application data folder and expects settings saved before the move to be read back afterwards,
 * while a folder that does not exist is refused.
 */
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Application.Requests.Settings.Queries;
using Xunit;

namespace Privenex.Application.Tests
{
    public class SettingsTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public SettingsTests(AppFixture fixture) => _f = fixture;

        [Fact]
        public async Task StartReadsDefaultGeneralSettingsThenKeepsTheChosenCulture()
        {
            var settings = await _f.Mediator.Send(new GetGeneralSettings());
            // With no culture chosen, the stored culture name is null.
            Assert.Null(settings.CultureName);

            settings.CultureName = "de";
            await _f.Mediator.Send(new SetGeneralSettings(settings));

            Assert.Equal("de", (await _f.Mediator.Send(new GetGeneralSettings())).CultureName);
            await _f.Mediator.Send(new ResetGeneralSettings());
            // Reset returns the general settings to defaults, so the culture is null again.
            Assert.Null((await _f.Mediator.Send(new GetGeneralSettings())).CultureName);
        }
    
        [Fact]
        public async Task CameraSettingsAreSetReadAndResetAndFollowTheDataFolder()
        {
            var camera = await _f.Mediator.Send(new GetGlobalCameraSettings());
            camera.CameraTypes = CameraTypesDto.XimeaCamera;
            camera.SynchronizationMode = SynchronizationModeDto.ExternalTrigger;
            camera.MasterCameraId = "cam-1";
            // Three camera fields are changed and saved together; the read-back compares them as
            // one tuple.
            await _f.Mediator.Send(new SetGlobalCameraSettings(camera));

            var read = await _f.Mediator.Send(new GetGlobalCameraSettings());
            Assert.Equal((CameraTypesDto.XimeaCamera, SynchronizationModeDto.ExternalTrigger, "cam-1"),
                (read.CameraTypes, read.SynchronizationMode, read.MasterCameraId));

            var general = await _f.Mediator.Send(new GetGeneralSettings());
            general.DecimalSeparator = ",";
            await _f.Mediator.Send(new SetGeneralSettings(general));
            // The target folder is created first; a folder that does not exist is refused, as the
            // last test shows.
            var newFolder = Directory.CreateDirectory(Path.Combine(_f.DataFolder, "moved")).FullName;
            // A successful move is expected to return an empty collection.
            Assert.Empty(await _f.Mediator.Send(new ChangeApplicationDataFolder(newFolder, new Progress())));
            Assert.Equal(newFolder, await _f.Mediator.Send(new GetApplicationDataFolder()));
            // The new folder must hold at least one file after the move, so existing data is
            // carried into it.
            Assert.True(Directory.EnumerateFiles(newFolder, "*", SearchOption.AllDirectories).Any());
            // The decimal separator and the master camera id saved before the move are still read
            // back from the new folder.
            Assert.Equal(",", (await _f.Mediator.Send(new GetGeneralSettings())).DecimalSeparator);
            Assert.Equal("cam-1", (await _f.Mediator.Send(new GetGlobalCameraSettings())).MasterCameraId);

            await _f.Mediator.Send(new ResetGlobalCameraSettings());
            // Resetting the camera settings clears the master camera id to null.
            Assert.Null((await _f.Mediator.Send(new GetGlobalCameraSettings())).MasterCameraId);
        }

        [Fact]
        public async Task TrackingSettingsAreSetReadAndReset()
        {
            var tracking = await _f.Mediator.Send(new GetGlobalTrackingSettings());
            // The default is captured so the change can be made relative to it and the reset
            // compared against it.
            var defaultAveraging = tracking.DefaultAveragingSeconds;
            tracking.DefaultAveragingSeconds = defaultAveraging + 2.5;
            tracking.DisplayDecimalPlaces = 5;
            await _f.Mediator.Send(new SetGlobalTrackingSettings(tracking));
            var read = await _f.Mediator.Send(new GetGlobalTrackingSettings());
            Assert.Equal((defaultAveraging + 2.5, 5), (read.DefaultAveragingSeconds, read.DisplayDecimalPlaces));
            await _f.Mediator.Send(new ResetGlobalTrackingSettings());
            // Only the averaging value is compared after reset; the decimal places are not
            // checked.
            Assert.Equal(defaultAveraging, (await _f.Mediator.Send(new GetGlobalTrackingSettings())).DefaultAveragingSeconds);
        }

        [Fact]
        public async Task CalibrationSettingsAreSetReadAndReset()
        {
            var calibration = await _f.Mediator.Send(new GetGlobalCalibrationSettings());
            var defaultThickness = calibration.DefaultSettings.GridThickness;
            calibration.DefaultSettings.GridThickness = defaultThickness + 3;
            // The error limit the rod adjustment reads is kept with the calibration settings.
            calibration.RodCalibrationAdjustmentSettings.MaxRmsError = 0.3;
            await _f.Mediator.Send(new SetGlobalCalibrationSettings(calibration));
            var read = await _f.Mediator.Send(new GetGlobalCalibrationSettings());
            Assert.Equal((defaultThickness + 3, 0.3), (read.DefaultSettings.GridThickness, read.RodCalibrationAdjustmentSettings.MaxRmsError));
            await _f.Mediator.Send(new ResetGlobalCalibrationSettings());
            Assert.Equal(defaultThickness, (await _f.Mediator.Send(new GetGlobalCalibrationSettings())).DefaultSettings.GridThickness);
        }

        [Fact]
        public async Task DataFolderThatDoesNotExistIsRefused()
        {
            // Path.Combine(DataFolder, "missing") is never created, so the change throws
            // DirectoryNotFoundException.
            await Assert.ThrowsAsync<DirectoryNotFoundException>(() =>
                _f.Mediator.Send(new ChangeApplicationDataFolder(Path.Combine(_f.DataFolder, "missing"), new Progress())));
        }
    }
}
