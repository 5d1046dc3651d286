/*
 * Checks the itemsTree service. After start, a mouse press sent to the root object is logged, and
 * it stops being logged after stop. Start is refused when the engine has no root object.
 */
using Ralnomex.Qt.Core;
using Ralnomex.Qt.Gui;
using Xunit;

namespace Ralnomex.AppConnect.Tests
{
    public class ItemsTreeTests
    {
        [Fact]
        public void StartLogsTheRootsEventsUntilStop()
        {
            using var client = new Client();
            var mark = Host.Mark();

            // The reply to start is expected to be a Request of the host's own, with the text
            // ItemsTreeData.
            client.Send("itemsTree", "start");
            var request = client.Receive();
            Assert.Equal(("itemsTree", (byte)MessageType.Request, "ItemsTreeData"), (request.Service, request.Type, request.Text));
            mark = Host.WaitFor("Items tree started...", mark);
            client.Send("itemsTree", "start");
            client.Receive();

            // SendEvent calls the installed filters on this thread before it returns, so the log
            // lines follow from this call alone.
            QCoreApplication.SendEvent(Host.Root, new QMouseEvent(12, 34));
            mark = Host.WaitFor("EventFilter: ", mark);
            mark = Host.WaitFor("mouseEvent: 12x34", mark);

            client.Send("itemsTree", "stop");
            mark = Host.WaitFor("Items tree stopped...", mark);
            QCoreApplication.SendEvent(Host.Root, new QMouseEvent(5, 6));
            // Since delivery happens inside SendEvent, an absent line right after the call means
            // the filter was removed, not that it was late.
            Assert.DoesNotContain("mouseEvent", Host.Since(mark));
        }

        [Fact]
        public void StartWithoutARootObjectIsRefused()
        {
            using var client = new Client();
            var mark = Host.Mark();
            // Without a root object there is nothing to watch. The root is put back in finally for
            // later tests.
            Host.Engine.RootObjects().Clear();

            try
            {
                client.Send("itemsTree", "start");
                Host.WaitFor("Items tree not started!!!", mark);
            }
            finally
            {
                Host.Engine.RootObjects().Add(Host.Root);
            }
        }
    }
}
