// Stand-in for NRtfTree's RtfNodeType: the kinds of node in a parsed RTF tree.
namespace Net.Sgoliver.NRtfTree.Core
{
    public enum RtfNodeType
    {
        /// <summary>A {...} group; the root node is also a group.</summary>
        Group,
        /// <summary>A control word such as \par or \b0, or a control symbol such as \*.</summary>
        Control_Symbol,
        /// <summary>A \'hh escape: NodeKey is "'" and Parameter is the byte value.</summary>
        Text_SpecialChar,
        /// <summary>A run of plain text; NodeKey is the text.</summary>
        Text
    }
}
