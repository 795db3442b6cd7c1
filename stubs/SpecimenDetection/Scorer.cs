// Stand-in for SpecimenDetection, which no registry here serves: an AI model scorer. No model runtime is available here, so it loads the model bytes and predicts no specimen.
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using SpecimenDetection.Scorer.Models;

namespace SpecimenDetection.Scorer.Models
{
    public class SpecimenModelConfig
    {
    }

    public class SpecimenModelConfigBuilder
    {
        public SpecimenModelConfig Build() => new SpecimenModelConfig();
    }

    public class SpecimenPrediction
    {
        public string Label { get; init; }
        public double ConfidenceScore { get; init; }
        public Rectangle2D Rectangle { get; init; }
    }
}

namespace SpecimenDetection.Scorer
{
    public class SpecimenScorer : IDisposable
    {
        private readonly byte[] _model;

        public SpecimenScorer(SpecimenModelConfig config, byte[] modelBytes, object sessionOptions)
        {
            _model = modelBytes ?? throw new ArgumentNullException(nameof(modelBytes));
        }

        /// <summary>Without a model runtime nothing is recognised.</summary>
        public List<SpecimenPrediction> Predict(ImageB image) => new List<SpecimenPrediction>();

        public void Dispose() { }
    }
}
