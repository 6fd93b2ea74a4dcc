/*
 * Adds up elapsed wall time per name. Get creates a name's entry on first use in a static
 * dictionary. Measure starts a stopwatch whose Dispose adds the time elapsed since Measure, so
 * wrapping code in a using block charges its duration to that name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SimpleSeriesPlateformer
{
    /// <summary>
    /// Named timer: Measure times the block it wraps and adds that time to the name's total.
    /// </summary>
    class Profile
    {
        static readonly Dictionary<string, Profile> profiles = new Dictionary<string, Profile>();

        public TimeSpan Total;

        public static Profile Get(string name)
        {
            Profile profile;
            if (!profiles.TryGetValue(name, out profile))
            {
                profile = new Profile();
                profiles.Add(name, profile);
            }
            return profile;
        }

        public IDisposable Measure()
        {
            return new Measurement(this);
        }

        class Measurement : IDisposable
        {
            readonly Profile profile;
            readonly Stopwatch watch = Stopwatch.StartNew();

            public Measurement(Profile profile)
            {
                this.profile = profile;
            }

            public void Dispose()
            {
                // Each call adds the whole time since creation, so the measurement should be
                // disposed only once.
                profile.Total += watch.Elapsed;
            }
        }
    }
}
