/*
 * Flags CPU readings that are unusually high for each project key, using an exponentially weighted
 * moving mean and variance. For a new key, Check creates state and seeds it from the first
 * reading. Each later call updates the mean and variance and tests the reading against mean plus K
 * standard deviations. Check returns true once the run of anomalous readings reaches
 * MinConsecutive.
 */
using System;
using System.Collections.Generic;

namespace Backend.Helpers
{
    public class EwmaAnomalyDetector
    {
        public float Alpha { get; }
        public float K { get; }
        public float MinCpuForAlert { get; }
        public int MinConsecutive { get; }

        /// <summary>
        /// Holds one State per project key. Entries are never removed, so the dictionary grows with
        /// every distinct key passed to Check.
        /// </summary>
        private readonly Dictionary<string, State> _states = new Dictionary<string, State>();

        public EwmaAnomalyDetector(float alpha = 0.2f, float k = 3.0f, float minCpuForAlert = 60f, int minConsecutive = 2)
        {
            Alpha = alpha;
            K = k;
            MinCpuForAlert = minCpuForAlert;
            MinConsecutive = minConsecutive;
        }

        public bool Check(string projectKey, float cpuPercent, out float mean, out float std, out int consecutiveCount)
        {
            if (!_states.TryGetValue(projectKey, out var s))
            {
                s = new State();
                _states[projectKey] = s;
            }

            // The first reading only seeds the mean, with zero variance, and never raises an
            // alert.
            if (!s.Initialized)
            {
                s.Mean = cpuPercent;
                s.Var = 0f;
                s.Initialized = true;

                mean = s.Mean;
                std = 0f;
                s.ConsecutiveAnomalyCount = 0;
                consecutiveCount = s.ConsecutiveAnomalyCount;
                return false;
            }

            // EWMA 계산용 이전 mean 확보
            float prevMean = s.Mean;

            // EWMA mean
            float newMean = Alpha * cpuPercent + (1f - Alpha) * prevMean;
            s.Mean = newMean;

            // EW 분산 갱신 (newMean 기준)
            float diffPrev = cpuPercent - newMean;             // 표준 EWMA 스타일
            // The variance uses the deviation from the updated mean. For example, with Alpha 0.2,
            // mean 50, variance 0 and a reading of 90, the mean becomes 58 and the variance
            // 0.2*32*32 = 204.8. That gives a std of about 14.3 and a threshold of about 100.9, so
            // 90 is not an anomaly.
            s.Var = Alpha * diffPrev * diffPrev + (1f - Alpha) * s.Var;

            float std2 = (float)Math.Sqrt(s.Var);

            mean = s.Mean;
            std = std2;

            // 임계값: mean + K * std 로 비교
            float threshold = s.Mean + K * std2;

            // Both conditions must hold, so a reading below MinCpuForAlert never counts, however
            // far it is above the mean.
            bool isAnomaly = cpuPercent >= MinCpuForAlert && cpuPercent > threshold;

            if (isAnomaly)
            {
                s.ConsecutiveAnomalyCount++;
            }
            else
            {
                s.ConsecutiveAnomalyCount = 0;
            }

            consecutiveCount = s.ConsecutiveAnomalyCount;

            // Any non-anomalous reading resets the count to zero above, so true requires
            // MinConsecutive anomalies in a row.
            return s.ConsecutiveAnomalyCount >= MinConsecutive;
        }


        private class State
        {
            public float Mean;
            public float Var;
            public bool Initialized;
            public int ConsecutiveAnomalyCount;
        }
    }
}
