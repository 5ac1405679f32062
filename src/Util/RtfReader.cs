using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Net.Sgoliver.NRtfTree.Core;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace ImmerseLib.Util
{
    class RtfReader
    {
        /// <summary>
        /// bolded and italic record that a style is on. The WaitingForText flags record that its
        /// opening marker is not written yet, so the marker goes just before the first visible
        /// character and a style that covers no text leaves no markers.
        /// </summary>
        private Boolean bolded = false;
        private Boolean boldWaitingForText = false;
        private Boolean italic = false;
        private Boolean italicWaitingForText = false;


        /// <summary>
        /// True for a missing file, or for one whose third node in the first '*' group starts with
        /// ImmersEd, as in the {\*\generator ImmersEd ...;} group convertToRtf writes. Any
        /// exception while loading or navigating the tree, such as a missing group or too few
        /// children, gives false.
        /// </summary>
        public static bool IsImmersEdRTFOrNonExistent(string fileName)
        {
            if (File.Exists(fileName))
            {
                try
                {
                    var rtfTree = new RtfTree();
                    rtfTree.LoadRtfFile(fileName);
                    var firstNode = rtfTree.RootNode.FirstChild.SelectSingleChildGroup("*");
                    if (firstNode.ChildNodes[2].NodeKey.StartsWith("ImmersEd")) return true;
                    return false;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Body text starts at the first pard node among the document group's children. If there
        /// is none, an error is logged and extraction starts at index 0, where header groups such
        /// as the font table and generator are skipped.
        /// </summary>
        private string ConvertToText(RtfTreeNode mainNode)
        {
            RtfTreeNode pardNode = mainNode.SelectSingleChildNode("pard");
            int index = mainNode.ChildNodes.IndexOf(pardNode);
            if (index < 0)
            {
                Logger.Log(LogLevel.Error, LogCategory.IO, "Failed to find pard node.");
            }
            var result = new StringBuilder();
            // The tree's encoding decodes the \'hh byte escapes.
            extractText(result, mainNode, index < 0 ? 0 : index, mainNode.Tree.GetEncoding());
            return result.ToString();
        }

        /// <summary>
        /// Appends the text of n's children from startIndex on, recursing into groups. A group is
        /// skipped when its leading keyword, read past any '*' marker, is a non-text destination.
        /// After every non-empty group, pending closing markers are written and all style flags
        /// cleared, since RTF formatting ends with the group. Example: {\b bold} rest sets bold,
        /// writes *bold on the text, then closes with * to give *bold* rest.
        /// </summary>
        private void extractText(StringBuilder res, RtfTreeNode n, int startIndex, Encoding enc)
        {
            for (int i = startIndex; i < n.ChildNodes.Count; i++)
            {
                var child = n.ChildNodes[i];
                if (child.NodeType == RtfNodeType.Group)
                {
                    if (child.HasChildNodes())
                    {
                        var nodeIndex = child.FirstChild.NodeKey.Equals("*") ? 1 : 0;
                        if (nodeIndex < child.ChildNodes.Count)
                        {
                            var node = child.ChildNodes[nodeIndex].NodeKey;
                            if (!node.Equals("hyphen")
                                && !node.Equals("pict")
                                && !node.Equals("object")
                                && !node.Equals("fldinst")
                                && !node.Equals("themedata")
                                && !node.Equals("colorschememapping")
                                && !node.Equals("latentstyles")
                                && !node.Equals("datastore")
                                && !node.Equals("fonttbl")
                                && !node.Equals("colortbl")
                                && !node.Equals("stylesheet")
                                && !node.Equals("info")
                                && !node.Equals("generator")
                                )
                            {
                                extractText(res, child, 0, enc);
                            }
                            if (italic && !italicWaitingForText) res.Append("_");
                            if (bolded && !boldWaitingForText) res.Append("*");
                            bolded = italic = boldWaitingForText = italicWaitingForText = false;
                        }
                    }
                }
                else if (child.NodeType == RtfNodeType.Text_SpecialChar)
                {
                    // Only \'hh escapes are handled and other special characters add nothing.
                    // Pending opening markers are written first, as for plain text, and the single
                    // byte is then decoded, so with Windows-1252 \'e9 gives é.
                    if (child.NodeKey == "'")
                    {
                        if (bolded && boldWaitingForText)
                        {
                            boldWaitingForText = false;
                            res.Append("*");
                        }
                        if (italic && italicWaitingForText)
                        {
                            italicWaitingForText = false;
                            res.Append("_");
                        }
                        res.Append(enc.GetString(new[] { (byte)child.Parameter }));                      
                    }
                }
                else if (child.NodeType == RtfNodeType.Control_Symbol)
                {
                    // A newline for each \par; controls with no branch here, such as font or size,
                    // add nothing.
                    if (child.NodeKey.Equals("par"))
                    {
                        res.Append(Environment.NewLine);
                    }
                    else if (child.NodeKey.Equals("b"))
                    {
                        // Any parameter, such as \b0, turns bold off. The closing '*' is written
                        // only if the opening one was. A \b while bold is already on is ignored,
                        // so markers are never doubled.
                        if (child.HasParameter)
                        {
                            //closing operation here for .net
                            if (bolded && !boldWaitingForText) res.Append("*");
                            bolded = boldWaitingForText = false;
                        }
                        else
                        {
                            if (!bolded)
                            {
                                bolded = true;
                                boldWaitingForText = true;
                            }
                        }
                    }
                    else if (child.NodeKey.Equals("i"))
                    {
                        if (child.HasParameter)
                        {
                            //closing operation here for .net
                            if (italic && !italicWaitingForText) res.Append("_");
                            italic = italicWaitingForText = false;
                        }
                        else
                        {
                            if (!italic)
                            {
                                italic = true;
                                italicWaitingForText = true;
                            }
                        }
                    }
                    else if (child.NodeKey.Equals("plain"))
                    {
                        // \plain resets character formatting, so open markers close here in
                        // italic-then-bold order.
                        if (italic && !italicWaitingForText) res.Append("_");
                        if (bolded && !boldWaitingForText) res.Append("*");
                        bolded = italic = boldWaitingForText = italicWaitingForText = false;
                    }
                    else if (child.NodeKey.Equals("u"))
                    {
                        Logger.Log(LogLevel.Warn, LogCategory.IO, "Unexpected unicode section in rtf: " + child.Rtf);
                        res.Append(child.Rtf);
                    }
                }
                else if (child.NodeType == RtfNodeType.Text)
                {
                    // Opening markers go in bold-then-italic order, giving "*_", while closings go
                    // "_*", so the markers nest.
                    if (bolded && boldWaitingForText)
                    {
                        boldWaitingForText = false;
                        res.Append("*");
                    }
                    if (italic && italicWaitingForText)
                    {
                        italicWaitingForText = false;
                        res.Append("_");
                    }
                    res.Append(child.NodeKey);
                }
            }
        }
        public String readRtfFile(Stream stream)
        {
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            StreamReader sr = new StreamReader(stream);
            RtfTree rtfTree = new RtfTree();
            string s = sr.ReadToEnd();
            s = Utils.getUnicodeUnescapedString(s);
            rtfTree.LoadRtfText(s);
            Logger.Log(LogLevel.Info, LogCategory.Performance, "Time to load rtf file: " + sw.ElapsedMilliseconds);
            sw.Restart();
            string res = ConvertToText(rtfTree.RootNode.FirstChild);
            Logger.Log(LogLevel.Info, LogCategory.Performance, "Time to convert rtf file: " + sw.ElapsedMilliseconds);
            return res;
        }

        /// <summary>
        /// The body opens with \pard, where ConvertToText starts reading it back. The size is
        /// written in whole half-points, so 12 gives \fs24. The loop then copies text up to
        /// the next '*' or '_', with \, { and } escaped and each line break as \par, and turns
        /// each marker into a style toggle.
        /// </summary>
        public static String convertToRtf(string text, string fontName, double fontSize)
        {
            string fontSizeCommand = "\\pard\\f0" + "\\fs" + (int)Math.Round(fontSize * 2);
            string boldCommand = "\\b";
            string italicCommand = "\\i";
            string rtf = string.Format(@"{{\rtf1{{\fonttbl{{\f0 {0};}}}}{{\*\generator ImmersEd {1};}}", fontName, Utils.VersionString);
            string endRtf = "}";
            
            string res = rtf + fontSizeCommand + " ";


            int curIndex = 0;
            bool italic = false, bold = false;
            int indexBold = text.IndexOf('*', curIndex),
                indexItalic = text.IndexOf('_', curIndex);
            while (curIndex < text.Length)
            {
                // A missing marker has index -1, which Min would pick, so Max takes the other one
                // instead. With both missing, the rest of the text is copied and neither toggle
                // branch matches.
                int index = Math.Min(indexBold, indexItalic);
                if (index == -1) index = Math.Max(indexBold, indexItalic); //Check a second time, incase (b & i?), 
                if (index == -1) index = text.Length;

                if (curIndex < index)
                {
                    res += Regex.Replace(Utils.getUnicodeEscapedString(text.Substring(curIndex, index - curIndex).Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}")), "\r\n|\n|\r", @"\par ");
                    curIndex = index;
                }
                // The first '*' writes "\b " and the next writes "\b0 ". Trace for "a *b* c": "a
                // ", then "\b ", then "b", then "\b0 ", then " c". A marker without a partner
                // leaves the style on to the end of the text.
                if (index == indexBold)
                {
                    res += boldCommand;
                    if (bold) res += '0';
                    res += ' ';
                    bold = !bold;
                    ++curIndex;
                    indexBold = text.IndexOf('*', curIndex);
                }
                if (index == indexItalic)
                {
                    res += italicCommand;
                    if (italic) res += '0';
                    res += ' ';
                    italic = !italic;
                    ++curIndex;
                    indexItalic = text.IndexOf('_', curIndex);
                }
            }
            res += endRtf;
            return res;
        }

    } //End class
}
