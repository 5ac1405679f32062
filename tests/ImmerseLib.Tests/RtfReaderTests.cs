/*
 * Checks RtfReader both ways. convertToRtf turns marked-up text into RTF, and readRtfFile turns
 * RTF back into text with *bold* and _italic_ markers. IsImmersEdRTFOrNonExistent tells whether a
 * file may be overwritten.
 */
using System;
using System.IO;
using System.Text;
using ImmerseLib.Util;
using Xunit;

namespace ImmerseLib.Tests
{
    public class RtfReaderTests
    {
        static string readBack(string rtf)
        {
            return new RtfReader().readRtfFile(new MemoryStream(Encoding.UTF8.GetBytes(rtf)));
        }

        [Fact]
        public void SavedRtfReadsBackAsTheSameMarkedUpText()
        {
            string text = "First *bold* words" + Environment.NewLine + "Second _italic_ café" + Environment.NewLine + @"Hi {: a note :} C:\temp\file ok";

            string rtf = RtfReader.convertToRtf(text, "Courier New", 12);

            // RTF sizes are in half-points, so 12 points is written as \fs24.
            Assert.Contains(@"\fs24", rtf);
            Assert.Equal(text, readBack(rtf));
            // Any line break is a paragraph; a fractional size is written in whole half-points.
            string n = Environment.NewLine;
            // "\n", a lone "\r" and "\r\n" each end a paragraph, and each reads back as
            // Environment.NewLine. Size 12.25 is 24.5 half-points and still has to give valid RTF.
            Assert.Equal("a" + n + "b" + n + "c" + n + "d", readBack(RtfReader.convertToRtf("a\nb\rc\r\nd", "Arial", 12.25)));
        }

        [Fact]
        public void RtfWithoutPardReadsFromItsFirstLineWithoutTheHeader()
        {
            // This header has no \pard, so reading must start after the header groups and \fs24.
            string header = @"{\rtf1{\fonttbl{\f0 Courier New;}}{\*\generator ImmersEd 1.0.0;}\f0\fs24 ";

            Assert.Equal("First" + Environment.NewLine + "Second", readBack(header + @"First\par Second}"));
            Assert.Equal("Only", readBack(header + "Only}"));
        }

        [Fact]
        public void ForeignRtfKeepsItsStylesAsMarkersAndSkipsHeaderGroups()
        {
            // The {\b} group and \i ... \i0 become markers, and \'e9 decodes through code page
            // 1252 to é. After \i0 the first space ends the control word, and the second stays as
            // text.
            string rtf = @"{\rtf1\ansi\ansicpg1252{\fonttbl{\f0 Arial;}}{\*\generator Other;}\pard Plain {\b bold} \i slanted\i0  caf\'e9\par Next}";

            Assert.Equal("Plain *bold* _slanted_ café" + Environment.NewLine + "Next", readBack(rtf));
        }

        [Fact]
        public void OnlyOwnOrMissingRtfFilesAreSafeToOverwrite()
        {
            string own = Path.GetTempFileName();
            string foreign = Path.GetTempFileName();
            string plain = Path.GetTempFileName();
            File.WriteAllText(own, RtfReader.convertToRtf("text", "Arial", 10));
            // Another program's generator group, and below it no generator at all. Both must be
            // refused.
            File.WriteAllText(foreign, @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}{\*\generator Msftedit 5.41;}\pard text\par}");
            File.WriteAllText(plain, @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\pard text\par}");

            Assert.True(RtfReader.IsImmersEdRTFOrNonExistent(own));
            Assert.False(RtfReader.IsImmersEdRTFOrNonExistent(foreign));
            Assert.False(RtfReader.IsImmersEdRTFOrNonExistent(plain));
            // A path that does not exist may be written.
            Assert.True(RtfReader.IsImmersEdRTFOrNonExistent(own + ".missing"));
        }
    }
}
