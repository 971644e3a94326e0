using System;
using System.Threading;

namespace Backend.Helpers
{
    /// <summary> time manager </summary>
    public class TimerManager
    {
        /// <summary> timer </summary>
        private Timer _timer;

        /// <summary> Event signal that autoReset every cycle </summary>
        private AutoResetEvent _autoResetEvent;

        /// <summary> action to be executed</summary>
        private Action _action;

        /// <summary> start time of timer </summary>
        public DateTime TimerStarted { get; set; }

        /// <summary> started or stopped </summary>
        public bool IsTimerStarted { get; set; }

        /// <summary> maximum time </summary>
        public int Maxtime { get; set; }

        /// <summary>
        /// Starts the first run after 1 second, then repeats every 10 seconds until Maxtime seconds
        /// have gone by since TimerStarted.
        /// </summary>
        public void PrepareTimer(Action action)
        {
            _action = action;
            _autoResetEvent = new AutoResetEvent(false);
            _timer = new Timer(Execute, _autoResetEvent, 1000, 10000);
            TimerStarted = DateTime.Now;
            IsTimerStarted = true;
        }

        /// <summary>
        /// Timer callback: the action always runs first, and only then is the elapsed time checked,
        /// so the run that passes Maxtime still happens.
        /// </summary>
        public void Execute(object stateInfo)
        {
            // An exception left to escape a timer callback ends the process; the tick is logged and skipped.
            try { _action(); }
            catch (Exception ex) { NLog.LogManager.GetCurrentClassLogger().Error($"TimerManager Execute Error : {ex.InnerException?.Message ?? ex.Message}"); }

            // With Maxtime at 60, runs happen at roughly 1, 11, 21 and so on until the check sees
            // more than 60 seconds.
            if ((DateTime.Now - TimerStarted).TotalSeconds > Maxtime)
            {
                IsTimerStarted = false;
                _timer.Dispose();
            }
        }

        /// <summary>
        /// Swaps the work done on later ticks without restarting the timer or its time limit.
        /// </summary>
        public void ChangeAction(Action action)
        {
            _action = action;
        }


        public void Stop()
        {
            IsTimerStarted = false;
            _timer?.Dispose();
        }
    }
}
