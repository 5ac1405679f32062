// Stand-in for NRtfTree's RtfTreeNode: one node (group, control, special char or text) of an RTF tree.
using System.Collections.Generic;
using System.Text;

namespace Net.Sgoliver.NRtfTree.Core
{
    public class RtfTreeNode
    {
        /// <summary>
        /// Internal in this stub, so only its parser creates nodes, while NRtfTree's RtfTreeNode
        /// has public constructors.
        /// </summary>
        internal RtfTreeNode(RtfTree tree, RtfNodeType type, string key, bool hasParameter, int parameter)
        {
            Tree = tree;
            NodeType = type;
            NodeKey = key;
            HasParameter = hasParameter;
            Parameter = parameter;
            ChildNodes = new List<RtfTreeNode>();
        }

        public RtfNodeType NodeType { get; }

        public string NodeKey { get; }

        public bool HasParameter { get; }

        public int Parameter { get; }

        /// <summary>Direct children; empty for anything but a group.</summary>
        public List<RtfTreeNode> ChildNodes { get; }

        public RtfTree Tree { get; }

        public RtfTreeNode FirstChild
        {
            get { return ChildNodes.Count > 0 ? ChildNodes[0] : null; }
        }

        public bool HasChildNodes()
        {
            return ChildNodes.Count > 0;
        }

        /// <summary>First direct child control word or symbol with the given key, or null.</summary>
        public RtfTreeNode SelectSingleChildNode(string keyword)
        {
            foreach (RtfTreeNode child in ChildNodes)
            {
                if (child.NodeType == RtfNodeType.Control_Symbol && child.NodeKey == keyword)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// First direct child group whose first child, or the one after a leading \*, has the
        /// given key, or null.
        /// </summary>
        public RtfTreeNode SelectSingleChildGroup(string keyword)
        {
            foreach (RtfTreeNode child in ChildNodes)
            {
                if (child.NodeType != RtfNodeType.Group || !child.HasChildNodes())
                {
                    continue;
                }
                if (IsControl(child.ChildNodes[0], keyword))
                {
                    return child;
                }
                if (child.ChildNodes[0].NodeKey == "*" && child.ChildNodes.Count > 1
                    && IsControl(child.ChildNodes[1], keyword))
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>The RTF text of this node and its children.</summary>
        public string Rtf
        {
            get
            {
                var sb = new StringBuilder();
                WriteRtf(sb);
                return sb.ToString();
            }
        }

        private static bool IsControl(RtfTreeNode node, string keyword)
        {
            return node.NodeType == RtfNodeType.Control_Symbol && node.NodeKey == keyword;
        }

        private void WriteRtf(StringBuilder sb)
        {
            switch (NodeType)
            {
                case RtfNodeType.Group:
                    sb.Append('{');
                    for (int i = 0; i < ChildNodes.Count; i++)
                    {
                        ChildNodes[i].WriteRtf(sb);
                        // A control word needs a space to end it before following text.
                        if (ChildNodes[i].NodeType == RtfNodeType.Control_Symbol
                            && char.IsLetter(ChildNodes[i].NodeKey[0])
                            && i + 1 < ChildNodes.Count && ChildNodes[i + 1].NodeType == RtfNodeType.Text)
                        {
                            sb.Append(' ');
                        }
                    }
                    sb.Append('}');
                    break;
                case RtfNodeType.Control_Symbol:
                    sb.Append('\\').Append(NodeKey);
                    if (HasParameter)
                    {
                        sb.Append(Parameter);
                    }
                    break;
                case RtfNodeType.Text_SpecialChar:
                    sb.Append("\\'").Append(Parameter.ToString("x2"));
                    break;
                default:
                    foreach (char c in NodeKey)
                    {
                        if (c == '\\' || c == '{' || c == '}')
                        {
                            sb.Append('\\');
                        }
                        sb.Append(c);
                    }
                    break;
            }
        }
    }
}
