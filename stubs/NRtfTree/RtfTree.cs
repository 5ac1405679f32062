// Stand-in for NRtfTree's RtfTree: parses RTF text into a tree of RtfTreeNode.
using System.IO;
using System.Text;

namespace Net.Sgoliver.NRtfTree.Core
{
    public class RtfTree
    {
        private const int DefaultCodePage = 1252;

        /// <summary>Node whose FirstChild is the outer {\rtf1 ...} group.</summary>
        public RtfTreeNode RootNode { get; private set; }

        /// <summary>
        /// Returns nothing here and reports no parse result, while NRtfTree's LoadRtfFile returns
        /// an int result code.
        /// </summary>
        public void LoadRtfFile(string path)
        {
            // Latin-1 maps each byte to one char, so any non-ASCII bytes survive unchanged.
            LoadRtfText(File.ReadAllText(path, Encoding.GetEncoding(28591)));
        }

        public void LoadRtfText(string text)
        {
            // The root is made as a Group, so RootNode.Rtf wraps the document in one more pair of
            // braces. NRtfTree gives the root its own Root node type.
            RootNode = new RtfTreeNode(this, RtfNodeType.Group, "", false, 0);
            RtfTreeNode current = RootNode;
            var parents = new System.Collections.Generic.Stack<RtfTreeNode>();
            var run = new StringBuilder();
            int pos = 0;

            while (pos < text.Length)
            {
                char c = text[pos];
                if (c == '\r' || c == '\n')
                {
                    pos++;
                }
                else if (c == '{')
                {
                    FlushText(current, run);
                    var group = new RtfTreeNode(this, RtfNodeType.Group, "", false, 0);
                    current.ChildNodes.Add(group);
                    parents.Push(current);
                    current = group;
                    pos++;
                }
                else if (c == '}')
                {
                    FlushText(current, run);
                    if (parents.Count > 0)
                    {
                        current = parents.Pop();
                    }
                    pos++;
                }
                else if (c == '\\')
                {
                    pos = ReadControl(text, pos + 1, current, run);
                }
                else
                {
                    run.Append(c);
                    pos++;
                }
            }
            FlushText(current, run);
        }

        /// <summary>The code page from \ansicpg in the outer group, or Windows-1252 without one.</summary>
        public Encoding GetEncoding()
        {
            RtfTreeNode doc = RootNode == null ? null : RootNode.FirstChild;
            RtfTreeNode cpg = doc == null ? null : doc.SelectSingleChildNode("ansicpg");
            if (cpg != null && cpg.HasParameter)
            {
                try
                {
                    return Encoding.GetEncoding(cpg.Parameter);
                }
                catch (System.Exception)
                {
                    // Unknown code page: fall back to the default below.
                }
            }
            return Encoding.GetEncoding(DefaultCodePage);
        }

        /// <summary>Reads what follows a backslash at pos and returns the position after it.</summary>
        private int ReadControl(string text, int pos, RtfTreeNode current, StringBuilder run)
        {
            if (pos >= text.Length)
            {
                return pos;
            }
            char c = text[pos];

            if (c == '\\' || c == '{' || c == '}')
            {
                run.Append(c);
                return pos + 1;
            }

            FlushText(current, run);

            if (c == '\'')
            {
                int value = 0;
                int start = pos + 1;
                int end = start;
                while (end < text.Length && end < start + 2 && IsHex(text[end]))
                {
                    end++;
                }
                if (end > start)
                {
                    value = System.Convert.ToInt32(text.Substring(start, end - start), 16);
                }
                current.ChildNodes.Add(new RtfTreeNode(this, RtfNodeType.Text_SpecialChar, "'", true, value));
                return end;
            }

            if (c == '\r' || c == '\n')
            {
                // A backslash before a line break means \par.
                current.ChildNodes.Add(new RtfTreeNode(this, RtfNodeType.Control_Symbol, "par", false, 0));
                return pos + 1;
            }

            if (!IsAsciiLetter(c))
            {
                // Control symbol such as \* or \~.
                current.ChildNodes.Add(new RtfTreeNode(this, RtfNodeType.Control_Symbol, c.ToString(), false, 0));
                return pos + 1;
            }

            int keyStart = pos;
            while (pos < text.Length && IsAsciiLetter(text[pos]))
            {
                pos++;
            }
            string key = text.Substring(keyStart, pos - keyStart);

            int paramStart = pos;
            if (pos < text.Length && text[pos] == '-')
            {
                pos++;
            }
            int digitStart = pos;
            while (pos < text.Length && char.IsDigit(text[pos]) && text[pos] < 128)
            {
                pos++;
            }
            bool hasParameter = pos > digitStart;
            int parameter = 0;
            if (hasParameter)
            {
                int.TryParse(text.Substring(paramStart, pos - paramStart), out parameter);
            }
            else
            {
                pos = paramStart;
            }

            // A single space ends the control word and is not part of the text.
            if (pos < text.Length && text[pos] == ' ')
            {
                pos++;
            }

            current.ChildNodes.Add(new RtfTreeNode(this, RtfNodeType.Control_Symbol, key, hasParameter, parameter));
            return pos;
        }

        private void FlushText(RtfTreeNode current, StringBuilder run)
        {
            if (run.Length > 0)
            {
                current.ChildNodes.Add(new RtfTreeNode(this, RtfNodeType.Text, run.ToString(), false, 0));
                run.Clear();
            }
        }

        private static bool IsAsciiLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        private static bool IsHex(char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }
    }
}
