/*
 * Works on 2D and 3D calibration files and camera model files through the fixture's mediator. Each
 * test creates its own file under a distinct name, then changes it, reads it back and deletes it.
 * Where the fixture's licence manager refuses a request, the file is written straight through its
 * repository instead, so the later requests still have a file to act on.
 */
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Geometry.Transforms;
using Privenex.Application.Requests.Calibration.Notifications;
using Privenex.Infrastructure;
using GalriNor.Types.Geometry;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Privenex.Domain.Repositories.Services;
using Xunit;

namespace Privenex.Application.Tests
{
    /// <summary>Calibration files and camera models, 2D, on the container of <see cref="AppFixture"/>.</summary>
    public class CalibrationTests : IClassFixture<AppFixture>
    {
        /// <summary>
        /// Holds the shared fixture, whose container and mediator every test here uses.
        /// </summary>
        private readonly AppFixture _f;

        public CalibrationTests(AppFixture fixture) => _f = fixture;

        [Fact]
        public async Task SavedCalibrationIsListedReportsItsMethodsTakesANewScaleAndIsDeleted()
        {
            // Uses the helpers of MethodsTests to save calibration cf-cal and a 2D method cf-m
            // that refers to it.
            await MethodsTests.SaveCalibration2D(_f, "cf-cal");
            await MethodsTests.CreateMethod2D(_f, "cf-m", "cf-cal");

            // With the last flag true, the listed entry for cf-cal names cf-m among its
            // referencing methods.
            var listed = await _f.Mediator.Send(new GetAllCalibrationFileInfos2D(false, false, true));
            Assert.Contains(listed.OfType<CalibrationFileInfoDto>(), c => c.Name == "cf-cal" && c.MethodsReferencingCalibration.Contains("cf-m"));
            Assert.Equal(new[] { "cf-m" }, await _f.Mediator.Send(new GetMethodNamesReferencingCalibration("cf-cal", false)));
            // A 64x48 camera with a focal length of 100 and centre (32, 24): per the assertion
            // below, this moves no probe of cf-m out of its images.
            var unchanged = new ComputedCalibration2D(new MonoCalibration(
                new SingleCameraModel("cam0", new Size2I(64, 48), new CameraMatrix(100, 100, 32, 24)), new MonoCoordinates()));
            // The same calibration moves no probe of the method out of its images.
            Assert.False((await _f.Mediator.Send(new GetAffectedMethodsByModifiedCalibration("cf-cal", new IComputedCalibration2D[] { unchanged }))).Any());

            // The 2D scale factor is changed to 1.25 and then read back through the calibration
            // info query.
            await _f.Mediator.Send(new ChangeScaleCompensationFactor2D("cf-cal", 1.25));
            Assert.Equal(1.25, (await _f.Mediator.Send(new GetCameraCalibrationInfo2D("cf-cal", false, false))).ScaleCompensationFactor);

            // After deletion, cf-cal is no longer listed.
            await _f.Mediator.Send(new DeleteCalibrationFile2D("cf-cal"));
            Assert.DoesNotContain((await _f.Mediator.Send(new GetAllCalibrationFileInfos2D(false, false, false))), c => c.Name == "cf-cal");
        }

        [Fact]
        public async Task CameraModelIsImportedOnceListedMatchedRenamedAndDeleted()
        {
            var file = Path.Combine(_f.DataFolder, "model-a.camModel");
            // The model file is written with the same serialization service that the import
            // request reads with.
            _f.Container.GetInstance<ICameraModelSerializationService>().ToFile(
                new CameraModelEntity("model-a", new SingleCameraModel("cam-7", new Size2I(640, 480), new CameraMatrix(800, 800, 320, 240))), file);

            Assert.Equal(ImportCameraModelResultDto.Ok, await _f.Mediator.Send(new ImportCameraModel(file)));
            // A second import of the same file is refused because the name is already taken.
            Assert.Equal(ImportCameraModelResultDto.NameAlreadyExists, await _f.Mediator.Send(new ImportCameraModel(file)));
            var info = Assert.Single((await _f.Mediator.Send(new GetAllCameraModelFileInfos())).OfType<CameraModelFileInfoDto>());
            Assert.Equal(("model-a", "cam-7", 800), (info.Name, info.CameraId, info.FocalLengthPx));

            // Two cameras share the id cam-7, but only the one at 640x480 matches the model's
            // size. The 64x48 camera gets no models.
            var matches = await _f.Mediator.Send(new GetApplicableCameraModels(new ICameraDescription[] { new Camera("cam-7", new Size2I(640, 480)), new Camera("cam-7", new Size2I(64, 48)) }));
            Assert.Equal((CameraModelPriorityDto.MatchingId, 0), (Assert.Single(matches[0]).Priority, matches[1].Count));

            await _f.Mediator.Send(new RenameCameraModel("model-a", "model-b"));
            // After the rename, the single listed model is model-b.
            Assert.Equal("model-b", Assert.Single(await _f.Mediator.Send(new GetAllCameraModelFileInfos())).Name);
            await _f.Mediator.Send(new DeleteCameraModelFile("model-b"));
            Assert.Empty(await _f.Mediator.Send(new GetAllCameraModelFileInfos()));
        }

        [Fact]
        public async Task StereoCalibrationTakesANewScaleAnnouncesItAndIsDeleted()
        {
            // Two identical 64x48 camera models with a translation of -100 along x between them.
            var stereo = new StereoCalibration(new SingleCameraModel("cam0", new Size2I(64, 48), new CameraMatrix(100, 100, 32, 24)),
                new SingleCameraModel("cam1", new Size2I(64, 48), new CameraMatrix(100, 100, 32, 24)), RigidTransform3D.Translation(-100, 0, 0));
            // Saving a computed 3D calibration is licensed: the licence stand-in refuses it, so the
            // file behind that check is written by the calibration repository itself.
            await Assert.ThrowsAsync<NotSupportedException>(() => _f.Mediator.Send(new SaveComputedCalibrations3D("st-cal", new IComputedCalibration[] { new StandardCalibration3D(stereo) })));
            // Calibration st-cal is written straight to the 3D repository after the licensed save
            // above is refused.
            _f.Container.GetInstance<IRepository<Calibration3D>>().Save(new Calibration3D("st-cal", new[] { stereo }));

            // Counts the ScaleCompensationFactorChanged notifications.
            var announced = 0;
            Action<ScaleCompensationFactorChanged> onChanged = _ => announced++;
            // The subscription goes through the static EventNotifier, so it is removed in finally
            // and cannot count events from other tests.
            EventNotifier.Subscribe(onChanged);
            try
            {
                await _f.Mediator.Send(new ChangeScaleCompensationFactor("st-cal", 2, true));
            }
            finally
            {
                EventNotifier.Unsubscribe(onChanged);
            }

            // The change is announced exactly once.
            Assert.Equal(1, announced);
            var info = await _f.Mediator.Send(new GetCameraCalibrationInfo3D("st-cal", false, false));
            // The new factor of 2 is read back, and the file is reported as stereo.
            Assert.Equal((2.0, true), (info.ScaleCompensationFactor, info.IsStereo));
            await _f.Mediator.Send(new DeleteCalibrationFile3D("st-cal"));
            Assert.DoesNotContain(await _f.Mediator.Send(new GetAllCalibrationFileInfos3D(false, false, false)), c => c.Name == "st-cal");
        }

        /// <summary>
        /// A minimal camera description built from an id and a maximum resolution, used to ask
        /// which models apply.
        /// </summary>
        private sealed record Camera(string Id, Size2I MaxResolution) : ICameraDescription
        {
            /// <summary>
            /// Every instance reports the same fixed model name.
            /// </summary>
            public string ModelName => "model";
        }
    }
}
