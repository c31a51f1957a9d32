// Stand-in of Android's text layout for the phone stand-in, drawing with SkiaSharp.
using System.Collections.Generic;
using SkiaSharp;

namespace Android.Text
{
    /// <summary>
    /// Text broken into lines at spaces to fit a width (a word too long for a line is split by
    /// characters, and '\n' always breaks), drawn left, right or centred within that width.
    /// </summary>
    public class StaticLayout : Layout
    {
        readonly TextPaint paint;
        readonly int width;
        readonly Alignment align;
        readonly float spacingmult, spacingadd;
        readonly List<string> lines = new List<string>();

        public StaticLayout(Java.Lang.ICharSequence source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
            : this(source?.ToString(), paint, width, align, spacingmult, spacingadd, includepad)
        {
        }

        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
        {
            this.paint = paint;
            this.width = width;
            this.align = align;
            this.spacingmult = spacingmult;
            this.spacingadd = spacingadd;
            foreach (string para in (source ?? "").Replace("\r\n", "\n").Split('\n'))
                BreakParagraph(para);
        }

        public override int LineCount => lines.Count;

        /// <summary>The text of each line, trailing spaces included.</summary>
        internal IReadOnlyList<string> Lines => lines;

        /// <summary>Distance from one baseline to the next.</summary>
        internal float LineHeight => paint.SkFont.Spacing * spacingmult + spacingadd;

        /// <summary>Height of all the lines, as Android's getHeight.</summary>
        public int Height => (int)System.Math.Ceiling(LineHeight * lines.Count);

        /// <summary>Draws with the top of the first line at y = 0 and the lines between x = 0 and the width.</summary>
        public override void Draw(Android.Graphics.Canvas canvas)
        {
            SKFont font = paint.SkFont;
            float y = -font.Metrics.Ascent;
            foreach (string line in lines)
            {
                string text = line.TrimEnd(' ');
                float w = font.MeasureText(text);
                float x = align == Alignment.AlignOpposite ? width - w : align == Alignment.AlignCenter ? (width - w) / 2 : 0;
                if (text.Length > 0)
                    canvas.Sk.DrawText(text, x, y, SKTextAlign.Left, font, paint.SkPaint);
                y += LineHeight;
            }
        }

        // Greedy: each line takes as much as fits; spaces hang past the edge; a break goes after
        // the last space that fits, else (one long word) after the last character that fits.
        void BreakParagraph(string para)
        {
            SKFont font = paint.SkFont;
            int start = 0;
            do
            {
                int i = start, lastBreak = -1;
                while (i < para.Length)
                {
                    if (para[i] == ' ')
                    {
                        lastBreak = ++i;
                        continue;
                    }
                    int next = char.IsHighSurrogate(para[i]) && i + 1 < para.Length ? i + 2 : i + 1;
                    if (font.MeasureText(para.Substring(start, next - start)) > width)
                        break;
                    i = next;
                }
                if (i >= para.Length)
                {
                    lines.Add(para.Substring(start));
                    return;
                }
                int end = lastBreak > start ? lastBreak : i > start ? i : (char.IsHighSurrogate(para[i]) && i + 1 < para.Length ? i + 2 : i + 1);
                lines.Add(para.Substring(start, end - start));
                start = end;
            }
            while (start < para.Length);
        }
    }
}
