/*
 * Mirrors the native accent-policy and window-composition data as C# types, laid out sequentially
 * so that marshalling keeps their fields in declared order.
 */
using System;
using System.Runtime.InteropServices;

namespace TelleRen
{
    /// <summary>
    /// user32's SetWindowCompositionAttribute types, used by MainWindow.ActivateBlur on Windows 10.
    /// </summary>
    internal enum AccentState
    {
        ACCENT_ENABLE_BLURBEHIND = 3
    }

    /// <summary>
    /// Keep the field order and types as declared: sequential layout passes them to native code
    /// position by position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AccentPolicy
    {
        public AccentState AccentState;
        public int AccentFlags;
        public int GradientColor;
        public int AnimationId;
    }

    internal enum WindowCompositionAttribute
    {
        WCA_ACCENT_POLICY = 19
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct WindowCompositionAttributeData
    {
        public WindowCompositionAttribute Attribute;
        public IntPtr Data;
        public int SizeOfData;
    }
}
