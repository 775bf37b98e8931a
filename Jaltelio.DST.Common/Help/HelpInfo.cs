/*
 * Holds help content and a popup size that defaults to HelpSettings, and estimates the height a
 * wrapped plain text needs.
 */
using System;

namespace Jaltelio.DST.Help
{
    public class HelpInfo
    {
        //  Properties
        //
        public string Content { get; set; }

        public double Width { get; set; } = HelpSettings._.DefaultWidth;

        public double Height { get; set; } = HelpSettings._.DefaultHeight;


        //  Methods
        //
        /// <summary>
        /// Estimates the height that a plain text needs when wrapped at the given width.
        /// </summary>
        public static double ComputeHeight(
            string content,
            double width)
        {
            if (string.IsNullOrEmpty(content))
                return 0.0;

            // Math.Max keeps at least one character per line when the width is narrow, which also
            // avoids a division by zero below.
            var charactersPerLine = Math.Max(1, (int)(width / AverageCharacterWidth));
            var lineCount = 0;

            foreach (var line in content.Replace("\r", "").Split('\n'))
            {
                // Ceiling division, and an empty line still counts as one. E.g. width 70 gives 10
                // characters per line, so lines of 12, 0 and 25 characters take 2, 1 and 3 lines:
                // 6 × 16 = 96.
                lineCount += Math.Max(1, (line.Length + charactersPerLine - 1) / charactersPerLine);
            }

            return lineCount * LineHeight;
        }


        //  Constants
        //
        private const double AverageCharacterWidth = 7.0;
        private const double LineHeight = 16.0;
    }
}
