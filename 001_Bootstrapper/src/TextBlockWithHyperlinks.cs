/*
 * Turns markers of the form "{n:label}" in the TextBlock's Text into hyperlinks whose command is
 * the n-th entry of HyperlinkCommands. A change to either Text or HyperlinkCommands calls
 * UpdateContent. UpdateContent scans for '{', lets TryParseHyperlink validate each candidate, and
 * rebuilds Inlines from plain runs and hyperlinks.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Hyperlink = System.Windows.Documents.Hyperlink;

namespace Bootstrapper
{
    /// <summary>
    /// Text block control with support for hyperlinks.
    /// </summary>
    public sealed class TextBlockWithHyperlinks : TextBlock
    {
        /// <summary>
        /// Hyperlinks target commands.
        /// </summary>
        public IEnumerable<ICommand> HyperlinkCommands
        {
            get { return (IEnumerable<ICommand>) GetValue(HyperlinkCommandsProperty); }
            set { SetValue(HyperlinkCommandsProperty, value); }
        }

        public static readonly DependencyProperty HyperlinkCommandsProperty =
            DependencyProperty.Register("HyperlinkCommands", typeof(IEnumerable<ICommand>), typeof(TextBlockWithHyperlinks));

        private struct HyperlinkData
        {
            public int Index { get; set; }
            public string Text { get; set; }
            public int SourceLength { get; set; }
        }

        /// <summary>
        /// Creates text block control with support for hyperlinks.
        /// </summary>
        public TextBlockWithHyperlinks()
        {
            // Both properties may be set in either order; re-rendering on each change lets the
            // final Inlines reflect the latest text and commands together.
            DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(TextBlock)).AddValueChanged(this, (sender, e) => UpdateContent());
            DependencyPropertyDescriptor.FromProperty(HyperlinkCommandsProperty, GetType()).AddValueChanged(this, (sender, e) => UpdateContent());
        }

        /// <summary>
        /// Requires '{', at least one digit, ':', a label of at least one character, then a closing
        /// '}'. For "{0:Terms}" at offset 0: n=0, the label starts at 3, the '}' is at 8,
        /// Text="Terms" and SourceLength=9. The label's first character is taken before '}' is
        /// searched, so "{0:}}" yields the label "}".
        /// </summary>
        private static bool TryParseHyperlink(string text, int offset, out HyperlinkData data)
        {
            data = new HyperlinkData();

            var i = offset;

            if (text[i++] != '{')
            {
                return false;
            }

            if (i == text.Length)
            {
                return false;
            }

            var nStart = i;

            for (; i < text.Length && char.IsDigit(text[i]); ++i) ;

            int n;
            if (!int.TryParse(text.Substring(nStart, i - nStart), NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
            {
                return false;
            }

            if (i == text.Length || text[i++] != ':')
            {
                return false;
            }

            if (i == text.Length)
            {
                return false;
            }

            var stringStart = i++;

            if (i == text.Length)
            {
                return false;
            }

            var stringEnd = text.IndexOf('}', stringStart + 1);
            if (stringEnd < 0)
            {
                return false;
            }

            data.Index = n;
            data.Text = text.Substring(stringStart, stringEnd - stringStart);
            data.SourceLength = stringEnd + 1 - offset;

            return true;
        }

        private void UpdateContent()
        {
            var text = Text;
            if (text == null)
            {
                return;
            }

            var textStart = 0;
            var inlines = new List<Inline>();

            // offset moves either past a whole parsed marker or one character past a rejected '{',
            // so the loop always advances.
            for (var offset = 0; offset < text.Length;)
            {
                var index = text.IndexOf('{', offset);
                if (index < 0)
                {
                    // textStart is still 0 when no hyperlink has been built yet, so the trailing
                    // run is added only after at least one hyperlink.
                    if (textStart > 0)
                    {
                        inlines.Add(new Run(text.Substring(textStart, text.Length - textStart)));
                    }

                    break;
                }

                HyperlinkData data;
                if (TryParseHyperlink(text, index, out data))
                {
                    // Leaves Inlines as they are until commands exist; setting HyperlinkCommands
                    // later triggers another rebuild.
                    if (HyperlinkCommands == null)
                    {
                        return;
                    }

                    if (textStart < index)
                    {
                        inlines.Add(new Run(text.Substring(textStart, index - textStart)));
                    }

                    // The parsed number picks the command by its zero-based position in the
                    // sequence.
                    var hyperlink = new Hyperlink(new Run(data.Text)) {Command = HyperlinkCommands.ElementAt(data.Index)};
                    inlines.Add(hyperlink);

                    offset = index + data.SourceLength;
                    textStart = offset;
                }
                else
                {
                    // A '{' that does not start a valid marker remains part of the plain text.
                    offset = index + 1;
                }
            }

            // The list is non-empty only when a hyperlink was built, so text without markers keeps
            // the TextBlock's own rendering.
            if (inlines.Any())
            {
                Inlines.Clear();
                Inlines.AddRange(inlines);
            }
        }
    }
}
