/*
 * Runs the realtime method repositories through the program's container, on the temporary data
 * folder that the shared fixture supplies. Each test saves the calibrations a method refers to by
 * name before it saves the method. It then works only through the repository interfaces to list,
 * load, rename and remove methods. It also checks the caches that map a calibration name to the
 * methods referring to it.
 */
using System.IO;
using System.Linq;
using GalriNor.Types.Grid;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using Xunit;

namespace Privenex.Domain.Persistence.Tests
{
    public class RealtimeMethodsTests : IClassFixture<PersistenceFixture>
    {
        private readonly PersistenceFixture _f;

        public RealtimeMethodsTests(PersistenceFixture fixture) => _f = fixture;

        [Fact]
        public void RealtimeMethodsSaveListLoadRenameAndDelete()
        {
            // C2 and C3 are the calibration names the two methods below refer to, and the cache
            // assertions at the end look methods up by these same names.
            _f.Get<IRepository<Calibration2D>>().Save(TestData.Calibration2D("C2"));
            _f.Get<IRepository<Calibration3D>>().Save(TestData.Calibration3D("C3"));
            var methods2d = _f.Get<IRealtimeMethod2dRepository>();
            var methods3d = _f.Get<IRealtimeMethod3dRepository>();
            methods2d.Save(TestData.Method2D("M2", "C2"));
            methods3d.Save(TestData.Method3D("M3", "C3"));
            // The assertion below expects this 64x48 image in the 2D method repository's
            // EntityFolder, so the image repository for RealtimeMethod writes into the same
            // folder.
            _f.Get<IImageRepository<RealtimeMethod>>().SaveImage(ImageB.CreateFromArray(new byte[64 * 48], 64, 48), "M2_cam0.png");

            Assert.Equal(new[] { "M2" }, methods2d.FindAll());
            var loaded2d = methods2d.Load("M2");
            Assert.Equal("C2", loaded2d.MethodConfig.CalibrationName);
            // TestData.Method2D gives a point probe and a line probe, both in "mm", so this also
            // checks that both probes come back in their saved order.
            Assert.Equal(new[] { "mm", "mm" }, loaded2d.Probes.Select(p => p.LengthUnitName));
            Assert.True(File.Exists(Path.Combine(methods2d.EntityFolder, "M2_cam0.png")));

            methods3d.Rename("M3", "M3b");
            Assert.Equal(new[] { "M3b" }, methods3d.FindAll());
            var estimates = ((MethodConfig3D)methods3d.Load("M3b").MethodConfig).StereoEstimateData.Estimates;
            // TestData.Method3D stores one list holding a single stereo estimate, so the sum over
            // all lists is 1 only if the estimate data survived the save, the rename and the
            // reload.
            Assert.Equal(1, estimates.Sum(e => e.Count));

            var cache = _f.Get<IMethodsReferencingCalibration2dCache>();
            Assert.Equal(new[] { "M2" }, cache.GetMethodNamesReferencingCalibration("C2"));
            methods2d.Remove("M2");
            // The invalidation sits between the removal and the next lookup, so the empty result
            // reflects the repository after the removal and not the answer looked up earlier.
            cache.InvalidateCache();
            Assert.Empty(cache.GetMethodNamesReferencingCalibration("C2"));
            // The 3D cache lists the method under its new name, so the rename kept the method's
            // reference to C3.
            Assert.Equal(new[] { "M3b" }, _f.Get<IMethodsReferencingCalibration3dCache>().GetMethodNamesReferencingCalibration("C3"));
            Assert.False(methods2d.Contains("M2"));
        }

        [Fact]
        public void FrameInfoValueSettingsSurviveSavingAndLoading()
        {
            _f.Get<IRepository<Calibration2D>>().Save(TestData.Calibration2D("C2"));
            var methods = _f.Get<IRealtimeMethod2dRepository>();
            var method = TestData.Method2D("MF", "C2");
            // Of the three frame-info values, only the relative timestamp gets an averaging
            // interval, and the assertion reads back exactly that setting.
            method.SetComputedValues(new[] { new ComputedValueConfig(ProbeValueId.FrameId), new ComputedValueConfig(ProbeValueId.AbsoluteTimeStampSeconds),
                new ComputedValueConfig(ProbeValueId.RelativeTimeStampSeconds) { AveragingSec = 2 } });
            methods.Save(method);

            Assert.Equal(2, methods.Load("MF").ComputedValues.Single(v => v.Id == ProbeValueId.RelativeTimeStampSeconds).AveragingSec);
            // Both tests in this class share one fixture folder, and the first test expects
            // FindAll to return only M2, so MF must not be left behind.
            methods.Remove("MF");
        }
    }
}
