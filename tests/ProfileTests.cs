/*
 * Checks that a Profile backed by Xml stores typed values in the file named by Name, keeps each
 * file separate when Name changes, and returns the caller's default for missing entries or
 * sections.
 */
using System;
using System.IO;
using SmartSwitch.Profile;
using Xunit;

namespace Tests
{
    public class ProfileTests
    {
        [Fact]
        public void ValuesRoundTripPerFileAndMissingOnesGiveTheDefault()
        {
            string first = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".epf");
            string second = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".epf");
            try
            {
                Profile profile = new Xml { Name = first };
                profile.SetValue("U1", "FRIENDLY_NAME", "Pump");
                profile.SetValue("U1", "FUSE_SIZE", 15);
                profile.SetValue("U1", "IN1_INVERTED", true);
                profile.SetValue("SENSORS", "AIN_TRIG_VOLT_MIN", 12.5);
                // Writing the same entry again replaces it, so the reopened read expects 20, not
                // 15.
                profile.SetValue("U1", "FUSE_SIZE", 20);

                // Changing Name sends later writes to the second file, so the first file keeps 20.
                profile.Name = second;
                profile.SetValue("U1", "FUSE_SIZE", 5);

                // A new instance on the first path sees only what was saved to disk.
                Profile reopened = new Xml { Name = first };
                Assert.Equal("Pump", reopened.GetValue("U1", "FRIENDLY_NAME", ""));
                Assert.Equal(20, reopened.GetValue("U1", "FUSE_SIZE", 0));
                Assert.True(reopened.GetValue("U1", "IN1_INVERTED", false));
                Assert.Equal(12.5, reopened.GetValue("SENSORS", "AIN_TRIG_VOLT_MIN", 0.0));
                Assert.Equal(7, reopened.GetValue("U1", "MIN_VOLTAGE", 7));
                // A section that was never written, read with a null default, gives null.
                Assert.Null(reopened.GetValue("U2", "FRIENDLY_NAME", null));
                Assert.True(reopened.HasSection("U1"));
                Assert.False(reopened.HasSection("U2"));
                Assert.True(reopened.HasEntry("U1", "FUSE_SIZE"));
                Assert.False(reopened.HasEntry("U1", "MIN_VOLTAGE"));

                // The second file holds only the one entry written after the switch, so SENSORS is
                // absent there.
                reopened.Name = second;
                Assert.Equal(5, reopened.GetValue("U1", "FUSE_SIZE", 0));
                Assert.False(reopened.HasSection("SENSORS"));

                // A path that was never written has no sections, and every read gives back the
                // default.
                reopened.Name = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".epf");
                Assert.False(reopened.HasSection("U1"));
                Assert.Equal("none", reopened.GetValue("U1", "FRIENDLY_NAME", "none"));
            }
            finally
            {
                // File.Delete does not throw for a missing file, so cleanup still runs if a write
                // failed early.
                File.Delete(first);
                File.Delete(second);
            }
        }
    }
}
