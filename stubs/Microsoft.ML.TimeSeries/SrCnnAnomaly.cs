// Stand-in for the NuGet package Microsoft.ML.TimeSeries, which is not served here.
// DetectAnomalyBySrCnn scores each point by the spectral residual (SR) of the window ending at it:
// Fourier magnitude, log-spectrum minus its moving average, inverse transform -> saliency map,
// score = (saliency - local average saliency) / local average, anomaly when score > threshold.
// Output column: double vector [isAnomaly (0/1), rawScore, magnitude (saliency)] per row.
using System.Numerics;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms.TimeSeries;

namespace Microsoft.ML
{
    public static class SrCnnTransformsCatalogExtensions
    {
        /// <summary>Spectral-residual anomaly detector over a float input column.</summary>
        public static SrCnnAnomalyEstimator DetectAnomalyBySrCnn(this TransformsCatalog catalog, string outputColumnName, string inputColumnName,
            int windowSize = 64, int backAddWindowSize = 5, int lookaheadWindowSize = 5, int averageingWindowSize = 3,
            int judgementWindowSize = 21, double threshold = 0.3)
            => new SrCnnAnomalyEstimator(new SrCnnSettings(outputColumnName, inputColumnName, windowSize, backAddWindowSize,
                lookaheadWindowSize, averageingWindowSize, judgementWindowSize, threshold));
    }
}

namespace Microsoft.ML.Transforms.TimeSeries
{
    internal sealed record SrCnnSettings(string OutputColumnName, string InputColumnName, int WindowSize, int BackAddWindowSize,
        int LookaheadWindowSize, int AveragingWindowSize, int JudgementWindowSize, double Threshold);

    public sealed class SrCnnAnomalyEstimator : IEstimator<ITransformer>
    {
        private readonly SrCnnSettings _settings;

        internal SrCnnAnomalyEstimator(SrCnnSettings settings)
        {
            if (settings.WindowSize < 2 || settings.BackAddWindowSize < 1 || settings.LookaheadWindowSize < 1 ||
                settings.AveragingWindowSize < 1 || settings.JudgementWindowSize < 1 || settings.Threshold < 0)
                throw new ArgumentOutOfRangeException(nameof(settings), "SR-CNN window sizes must be positive (window at least 2) and the threshold not negative.");
            _settings = settings;
        }

        public ITransformer Fit(IDataView input) => new SrCnnAnomalyTransformer(_settings);

        /// <summary>Schema propagation is not offered by this stand-in; fit it and ask the transformer instead.</summary>
        public SchemaShape GetOutputSchema(SchemaShape inputSchema) =>
            throw new NotSupportedException("Use Fit(...).GetOutputSchema(DataViewSchema) with the SR-CNN stand-in.");
    }

    /// <summary>Batch transformer: reads the whole input column and scores every row.</summary>
    public sealed class SrCnnAnomalyTransformer : ITransformer
    {
        private sealed class Row
        {
            public float Input { get; set; }
            public double[] Output { get; set; } = Array.Empty<double>();
        }

        private readonly SrCnnSettings _settings;

        internal SrCnnAnomalyTransformer(SrCnnSettings settings) => _settings = settings;

        public bool IsRowToRowMapper => false;

        public DataViewSchema GetOutputSchema(DataViewSchema inputSchema)
        {
            if (inputSchema.GetColumnOrNull(_settings.InputColumnName) == null)
                throw new ArgumentOutOfRangeException(nameof(inputSchema), $"Input column '{_settings.InputColumnName}' not found.");
            return Build(_settings, Array.Empty<float>()).Schema;
        }

        public IRowToRowMapper GetRowToRowMapper(DataViewSchema inputSchema) =>
            throw new NotSupportedException("The SR-CNN detector scores a whole series and is not a row-to-row mapper.");

        public IDataView Transform(IDataView input) =>
            Build(_settings, input.GetColumn<float>(_settings.InputColumnName).ToArray());

        void ICanSaveModel.Save(ModelSaveContext ctx) => throw new NotSupportedException("Saving the SR-CNN stand-in is not supported.");

        /// <summary>A data view with the input column and the scored output vector column.</summary>
        internal static IDataView Build(SrCnnSettings s, float[] values)
        {
            double[][] scores = SpectralResidual.Detect(values, s);
            var rows = values.Select((v, i) => new Row { Input = v, Output = scores[i] }).ToList();

            var definition = SchemaDefinition.Create(typeof(Row));
            definition[nameof(Row.Input)].ColumnName = s.InputColumnName;
            definition[nameof(Row.Output)].ColumnName = s.OutputColumnName;
            definition[s.OutputColumnName].ColumnType = new VectorDataViewType(NumberDataViewType.Double, 3);
            return new MLContext().Data.LoadFromEnumerable(rows, definition);
        }
    }

    internal static class SpectralResidual
    {
        private const double Eps = 1e-8;

        public static double[][] Detect(float[] values, SrCnnSettings s)
        {
            var result = new double[values.Length][];
            for (int i = 0; i < values.Length; i++)
            {
                int start = Math.Max(0, i - s.WindowSize + 1);
                int len = i - start + 1;
                if (len < 3)
                {
                    result[i] = new double[] { 0, 0, 0 };
                    continue;
                }

                // Window ending at point i, extended past it by estimated points so that the last
                // real point is not at the edge of the transform.
                var window = new double[len + s.BackAddWindowSize];
                for (int j = 0; j < len; j++)
                    window[j] = values[start + j];
                double next = ExtendPoint(window, len, s.LookaheadWindowSize);
                for (int j = len; j < window.Length; j++)
                    window[j] = next;

                double[] saliency = Saliency(window, s.AveragingWindowSize);

                // Score of the last real point against the average saliency of the points before it.
                int last = len - 1;
                int from = Math.Max(0, last - s.JudgementWindowSize);
                double localAverage = 0;
                for (int j = from; j < last; j++)
                    localAverage += saliency[j];
                localAverage /= last - from;

                double mag = saliency[last];
                double score = localAverage > Eps ? (mag - localAverage) / localAverage : 0;
                result[i] = new double[] { score > s.Threshold ? 1 : 0, score, mag };
            }
            return result;
        }

        /// <summary>
        /// Estimated continuation of the window: the mean of the lookahead points before the last one,
        /// so that the point being judged does not shape its own surroundings.
        /// </summary>
        private static double ExtendPoint(double[] x, int len, int lookahead)
        {
            int n = len - 1;
            int m = Math.Min(lookahead, n);
            double sum = 0;
            for (int i = 1; i <= m; i++)
                sum += x[n - i];
            return sum / m;
        }

        /// <summary>Saliency map: |IDFT(exp(log A - avg(log A)) * F / A)|.</summary>
        private static double[] Saliency(double[] x, int averagingWindow)
        {
            int n = x.Length;
            Complex[] spectrum = Dft(x.Select(v => new Complex(v, 0)).ToArray(), inverse: false);

            var logAmplitude = new double[n];
            for (int k = 0; k < n; k++)
                logAmplitude[k] = Math.Log(Math.Max(spectrum[k].Magnitude, Eps));

            var residual = new Complex[n];
            for (int k = 0; k < n; k++)
            {
                // Moving average of the log-spectrum, centred on bin k.
                int from = Math.Max(0, k - averagingWindow / 2), to = Math.Min(n - 1, k + averagingWindow / 2);
                double average = 0;
                for (int j = from; j <= to; j++)
                    average += logAmplitude[j];
                average /= to - from + 1;

                double amplitude = spectrum[k].Magnitude;
                residual[k] = amplitude < Eps ? Complex.Zero : Math.Exp(logAmplitude[k] - average) * (spectrum[k] / amplitude);
            }

            return Dft(residual, inverse: true).Select(c => c.Magnitude).ToArray();
        }

        /// <summary>Discrete Fourier transform (the windows are short, so the direct sum is used).</summary>
        private static Complex[] Dft(Complex[] input, bool inverse)
        {
            int n = input.Length;
            double sign = inverse ? 1 : -1;
            var output = new Complex[n];
            for (int k = 0; k < n; k++)
            {
                Complex sum = Complex.Zero;
                for (int t = 0; t < n; t++)
                    sum += input[t] * Complex.FromPolarCoordinates(1, sign * 2 * Math.PI * k * t / n);
                output[k] = inverse ? sum / n : sum;
            }
            return output;
        }
    }
}
