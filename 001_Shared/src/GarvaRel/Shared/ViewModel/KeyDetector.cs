/*
 * Detects a burst of NumberOfClicks key presses within timeWindow seconds, measured from the first
 * press of the burst. The first press starts a one-shot timer, and reaching the required count
 * fires the normal callback, or the success callback in test mode, then resets. If the timer
 * elapses first, the counter resets, and in test mode the failure callback fires. PumpKeyEvent and
 * the timer callback, which runs on another thread, update the counter under a lock.
 */
using System;
using System.Timers;

namespace GarvaRel.Shared.ViewModel
{
    public class KeyDetector
    {
        /// <summary>
        /// Static, so one lock object is shared by all KeyDetector instances.
        /// </summary>
        static readonly object counterLock = new object();
        int ShortTimerInterval;
        Timer ShortTimer;
        int KeyPressCounter;
        private int TimeWindow { get; set; }
        private int NumberOfClicks { get; set; }

        private Action OnKeyDetection { get; set; }
        private Action OnTestSuccess{ get; set; }
        private Action OnTestFailed { get; set; }

        bool isTestModeEnabled;


        public KeyDetector(int timeWindow, int numOfClicks, Action onKeyDetection)
        {

            OnKeyDetection = onKeyDetection;
            NumberOfClicks = numOfClicks;
            ShortTimerInterval = TimeWindow = timeWindow;
            ShortTimer = new Timer();
            // One-shot: each burst gets a single timeout.
            ShortTimer.AutoReset = false;
            // timeWindow is in seconds; for example, 2 becomes 2000 ms.
            ShortTimer.Interval = ShortTimerInterval * 1000;
            ShortTimer.Elapsed += OnShortTimeElapsedHandler;
        }

        void OnShortTimeElapsedHandler(object sender, ElapsedEventArgs e)
        {
            lock (counterLock)
            {
                // With NumberOfClicks 3, two presses followed by a timeout report a test failure
                // and zero the counter.
                if (isTestModeEnabled && KeyPressCounter < NumberOfClicks)
                {
                    OnTestFailed?.Invoke();
                }
                KeyPressCounter = 0;
            }
        }

        public void PumpKeyEvent()
        {

            Logger.Info("KeyDetector.PumpKeyEvent : " + KeyPressCounter.ToString());
            lock (counterLock)
            {
                KeyPressCounter++;
                // Only the first press starts the window; later presses do not extend it. With a 2
                // s window and presses at 0, 1.5 and 2.5 s, the third press starts a new burst.
                if (KeyPressCounter == 1)
                {
                    RestartShortTimer();
                }
                // Equality is reached once per burst because ResetAll zeroes the counter right
                // after.
                if (KeyPressCounter == NumberOfClicks)
                {

                    if (isTestModeEnabled)
                    {
                        Logger.Info("################ Found 3 clicks: Test Mode #######################");
                        OnTestSuccess?.Invoke();
                    }
                    else
                    {
                        Logger.Info("################ Found 3 clicks: Active Mode #######################");
                        OnKeyDetection?.Invoke();
                    }
                    // Stopping the timer cancels the pending timeout, which in test mode would
                    // otherwise report failure on the zeroed counter.
                    ResetAll();
                }
            }

        }

        void RestartShortTimer()
        {
            // Stop then Start restarts the interval from the current moment.
            ShortTimer.Stop();
            ShortTimer.Start();
        }

        void ResetAll()
        {
            KeyPressCounter = 0;
            ShortTimer.Stop();
        }

        public void EnableTestMode(Action onTestSuccess,Action onTestFailed)
        {
            // Resetting first means presses counted before the mode change do not carry into the
            // test.
            ResetAll();
            isTestModeEnabled = true;
            OnTestSuccess = onTestSuccess;
            OnTestFailed = onTestFailed;
        }

        public void DisableTestMode()
        {
            ResetAll();
            isTestModeEnabled = false;
            OnTestSuccess = null;
            OnTestFailed = null;
        }
    }
}
