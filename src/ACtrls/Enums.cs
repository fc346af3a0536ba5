using System;
using System.Runtime.InteropServices;

namespace ACtrls {
    /// <summary>
    /// Direction of a page transition.
    /// </summary>
    public enum AFadeDirection {
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop,
        Blend
    }

    public enum TextVAlignment {
        Top,
        Middle,
        Bottom
    }

    public enum TextHAlignment {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// The BLENDFUNCTION structure AlphaBlend takes by value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BlendFunction {
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }
}
