/*
 * Checks the URL of a GATrackingEvent: the event field "5(ImmersEd*name)" is URI-escaped, and the
 * account id and event type are sent.
 */
using System;
using ImmerseLib.ViewModel;
using Xunit;

namespace ImmerseLib.Tests
{
    public class GATrackingEventTests
    {
        [Fact]
        public void TheEventFieldIsEscapedAndTheAccountIsSent()
        {
            string url = new GATrackingEvent("Update Check").GATrackingURL;

            Assert.StartsWith("http://www.google-analytics.com/__utm.gif?utmwv=", url);
            Assert.Contains("&utme=" + Uri.EscapeDataString("5(ImmersEd*Update Check)") + "&", url);
            Assert.Contains("&utmac=UA-00000000-0&", url);
            Assert.EndsWith("&utmt=event", url);
        }
    }
}
