// 다중 지표 EWMA+σ + 지표별 최소 임계값 지원

public class MultiMetricEwmaDetector
{
    /// <summary>
    /// Running statistics for one metric of one project: the EWMA mean, the EWMA variance, a
    /// warm-up flag and the current run of consecutive anomalies.
    /// </summary>
    private class State
    {
        public float Mean;
        public float Var;
        public bool Initialized;
        public int ConsecutiveAnomalyCount;
    }

    /// <summary>
    /// Keyed by project, then by metric name; Check creates entries on first use and nothing
    /// removes them.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, State>> _states = new();
    private readonly Dictionary<string, float> _metricMinThresholds;

    public float Alpha { get; }
    public float K { get; }
    public int MinConsecutive { get; }

    /// <summary>
    /// metricMinThresholds: 지표별 이상감지 하한 (e.g. "CPU"=50, "RT"=500)
    /// </summary>
    public MultiMetricEwmaDetector(float alpha = 0.2f, float k = 3.0f, int minConsecutive = 2, Dictionary<string, float> metricMinThresholds = null)
    {
        Alpha = alpha;
        K = k;
        MinConsecutive = minConsecutive;
        // Metric names missing from the map have no floor; a null argument falls back to CPU 50
        // and RT 500.
        _metricMinThresholds = metricMinThresholds ?? new Dictionary<string, float>
        {
            { "CPU", 50f },
            { "RT", 500f }
        };
    }

    /// <summary>
    /// 특정 프로젝트의 특정 지표에 대해 이상(Anomaly) 여부 판단
    /// </summary>
    public bool Check(string projectKey, string metricName, float value, out float mean, out float std, out int consecutive)
    {
        if (!_states.ContainsKey(projectKey))
            _states[projectKey] = new Dictionary<string, State>();
        if (!_states[projectKey].ContainsKey(metricName))
            _states[projectKey][metricName] = new State();

        var state = _states[projectKey][metricName];

        // warm-up (수렴 전)
        if (!state.Initialized)
        {
            // The first value only seeds the mean with zero variance and never counts as an
            // anomaly.
            state.Mean = value;
            state.Var = 0;
            state.Initialized = true;
            mean = state.Mean;
            std = 0;
            state.ConsecutiveAnomalyCount = 0;
            consecutive = 0;
            return false;
        }

        float previousMean = state.Mean;
        // The mean is updated first, so delta is measured against the new mean. For example, with
        // Alpha 0.2, a mean of 10 and a value of 20, the mean becomes 12, delta is 8, and a prior
        // variance of 0 gives 12.8.
        state.Mean = Alpha * value + (1 - Alpha) * previousMean;
        float delta = value - state.Mean;
        state.Var = Alpha * delta * delta + (1 - Alpha) * state.Var;
        float stdDev = (float)Math.Sqrt(state.Var);

        mean = state.Mean;
        std = stdDev;

        // Continuing the example, std is about 3.58 and the bound is 12 + 3·3.58 ≈ 22.7, so 20 is
        // not an anomaly.
        float upperBound = state.Mean + K * stdDev;

        // -- 지표별 최소 임계값 체크 --
        if (_metricMinThresholds.TryGetValue(metricName, out float minThreshold))
        {
            // A value below the floor resets the streak and is never an anomaly, but it has
            // already updated the mean and variance.
            if (value < minThreshold)
            {
                state.ConsecutiveAnomalyCount = 0;
                consecutive = 0;
                return false;
            }
        }

        // 이상치 여부
        bool isAnomaly = value > upperBound;
        if (isAnomaly)
            state.ConsecutiveAnomalyCount++;
        else
            state.ConsecutiveAnomalyCount = 0;

        consecutive = state.ConsecutiveAnomalyCount;

        // With MinConsecutive 2, the result is true from the second anomalous value in a row and
        // stays true while the run continues.
        return state.ConsecutiveAnomalyCount >= MinConsecutive;
    }
}
