/*
 * Caps how many requests are accepted within a sliding time window. Each CanExecuteRequest first
 * drops stored request times older than timeLimitInSeconds relative to DateTime.Now. While Start
 * has switched limiting on, a request is accepted and recorded only if fewer than rateLimit times
 * remain. After Stop, every request is accepted and none is recorded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    public class RateLimitWatcher
    {
        private int rateLimit;
        private float timeLimitInSeconds;
        private bool isLimiting;
        private List<DateTime> requestRegister;

        public RateLimitWatcher(int rateLimit, float timeLimitInSeconds)
        {
            this.rateLimit = rateLimit;
            this.timeLimitInSeconds = timeLimitInSeconds;
            this.requestRegister = new List<DateTime>();
        }

        public void Dispose()
        {
            this.Stop();
            this.requestRegister.Clear();
            // The register becomes null, so any later CanExecuteRequest throws
            // NullReferenceException.
            this.requestRegister = null;
        }

        public void Start()
        {
            this.isLimiting = true;
        }

        public void Stop()
        {
            this.isLimiting = false;
        }

        private bool IsWithinRateLimit
        {
            get { return this.requestRegister.Count < rateLimit; }
        }

        public bool CanExecuteRequest(DateTime timeOfRequest)
        {
            UpdateRegister();
            if (!isLimiting) {
                return true;
            } else {
                return AttemptRequest(timeOfRequest);
            }
        }

        private bool AttemptRequest(DateTime timeOfRequest)
        {
            bool isWithinRateLimit = this.IsWithinRateLimit;
            if (isWithinRateLimit) {
                AddToRegister(timeOfRequest);
            }
            return isWithinRateLimit;
        }

        private void UpdateRegister()
        {
            this.requestRegister.RemoveAll((timeToCheck) => {
                return IsOutDated(timeToCheck, DateTime.Now);
            });
        }

        private bool IsOutDated(DateTime timeToCheck, DateTime compareTo)
        {
            // Compares the absolute difference, so times further in the future than the window
            // also expire. With a limit of 3 per 10 seconds, requests at 0, 2 and 4 s are accepted
            // and one at 6 s is refused. At 11 s the 0 s entry has expired, so the next request is
            // accepted.
            return this.GetDifferenceInSeconds(timeToCheck, compareTo) > timeLimitInSeconds;
        }

        private float GetDifferenceInSeconds(DateTime first, DateTime second)
        {
            return Mathf.Abs((float)(second - first).TotalSeconds);
        }

        private void AddToRegister(DateTime timeOfRequest)
        {
            this.requestRegister.Add(timeOfRequest);
        }
    }
}
