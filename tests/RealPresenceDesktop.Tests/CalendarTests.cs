/*
 * A single calendar item in JSON is parsed by JsonHelper.Parse, and its dial string is built from
 * the vmrOptions.
 */
using RealPresenceDesktop.Model.Calendar;
using Xunit;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// The calendar reply as CalendarManager hands it to JsonHelper.
    /// </summary>
    public class CalendarTests
    {
        [Fact]
        public void SipMeetingDialsThePasscodeAfterTheRoomAndBeforeTheDomain()
        {
            var items = JsonHelper.Parse("{\"result\":\"success\",\"items\":[{\"subject\":\"Review\",\"organizer\":{\"name\":\"Ann\"},"
                + "\"vmrOptions\":{\"signallingPrefix\":\"sip\",\"vmr\":\"1234\",\"dialinPostfix\":\"@rmx.example.com\",\"meetingPasscode\":\"5678\"}}]}");

            // The parts give "sip" + ":" + "1234" + "**" + "5678" + "@rmx.example.com".
            Assert.Equal("sip:1234**5678@rmx.example.com", Assert.Single(items).DialStringForNormal);
        }
    }
}
