/*
 * Parses hex color strings into Unity colors.
 */
using System.Globalization;
using UnityEngine;

/// <summary>
/// 颜色工具
/// </summary>
public static class ColorUtil
{
    /// <summary>
    /// "RRGGBB" 或 "AARRGGBB", 可带 '#'
    /// </summary>
    public static Color HexToColor(string hex)
    {
        string digits = hex.TrimStart('#');
        uint value = uint.Parse(digits, NumberStyles.HexNumber);
        // Six digits carry no alpha byte, so full opacity is ORed in. Example: "FF8000" becomes
        // 0xFFFF8000, giving (1, ≈0.5, 0, 1).
        if (digits.Length == 6)
            value |= 0xff000000;
        return new Color(((value >> 16) & 0xff) / 255f, ((value >> 8) & 0xff) / 255f, (value & 0xff) / 255f, (value >> 24) / 255f);
    }
}
