/*
 * Checks the hotreload and uitest services through the console output they produce. The resource
 * "app" at /app, registered by Host, is the one already in place.
 */
using Xunit;

namespace Ralnomex.AppConnect.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void HotReloadReplacesARegisteredResourceOnly()
        {
            using var client = new Client();
            var mark = Host.Mark();

            // A name that was never registered cannot be unregistered, and the host is expected to
            // log that and replace nothing.
            client.Send("hotreload", "never-registered", "data");
            mark = Host.WaitFor("Not unregister never-registered...", mark);

            // 1234 'x' characters are 1234 bytes in UTF-8, so the reloaded app resource should
            // report 1234 bytes.
            client.Send("hotreload", "app", new string('x', 1234));
            // Only the first line after "Reloaded: " is checked, so text from other output is not
            // matched.
            var line = Host.Since(Host.WaitFor("Reloaded: ", mark)).Split('\n')[0];
            Assert.Contains("/app (1234 bytes)", line);
            Assert.DoesNotContain("never-registered", line);
        }

        [Fact]
        public void UITestCreatesTheBundlesMainComponent()
        {
            using var client = new Client();
            var mark = Host.Mark();

            client.Send("uitest", "other_bundle", "bundle");
            // The component url is the same whichever bundle is named. Nothing is rooted at
            // /uitest_bundle yet, so the component reports an error.
            mark = Host.WaitFor("qrc:///uitest_bundle/test_main.qml: No such file or directory", mark);

            client.Send("uitest", "uitest_bundle", "bundle");
            Host.WaitFor("Object test_main", mark);
        }
    }
}
