/*
 * Turns a verse's HTML-like markup into a Xamarin.Forms FormattedString using plain string
 * splitting and Contains tests, with no real HTML parsing. Convert cuts the text on paragraph and
 * figure tags and skips chunks holding a figure or a data-caller attribute. It strips optbreak
 * tags and breaks chunks with inline span tags into pieces. Every piece goes to GetSpan, which
 * picks font, size, style, indent and trailing line breaks from the class marker it finds, or
 * returns null to drop the piece. Each non-null span gets the shared line height and is appended
 * in source order.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
namespace Selsavia.Converters
{
    public class HtmlVerseConverter : IValueConverter
    {
        /// <summary>
        /// Line-height multiplier that Convert gives to every span it appends; GetSpan itself never
        /// sets LineHeight.
        /// </summary>
        const double lineSpacing = 1.2;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a string, null included, yields null rather than an empty
            // FormattedString.
            if (value is string verseContent == false)
            {
                return null;
            }
            FormattedString fs = new FormattedString();
            // Splitting on "<p " leaves each chunk beginning with its attributes, e.g.
            // `class="q1">text`, which is the shape GetSpan's Contains and Replace tests expect.
            // Closing tags vanish, and empty pieces between adjacent tags are dropped. Other tags,
            // such as "<span", stay inside the chunk for the branches below.
            var splits = verseContent.Split(new string[] { "<p ", "</p>", "</figure>" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string source in splits)
            {
                // Because "</figure>" is a separator, the chunk holding an opening figure tag runs
                // up to its close. That chunk is skipped whole, along with any text before the tag
                // back to the previous separator.
                if (source.Contains("<figure"))
                {
                    continue;
                }
                else if (source.Contains("data-caller"))
                {
                    // A chunk carrying a data-caller attribute is dropped entirely, together with
                    // any other text in the same chunk.
                    continue;
                }
                else if (source.Contains("<optbreak"))
                {
                    // All four optbreak spellings are removed so the paragraph renders as one
                    // span. This branch comes before the span test, so such a chunk is never split
                    // on inner span tags.
                    string paragraph = source.Replace("<optbreak/>", "").Replace("</optbreak>", "").Replace(" <optbreak>", "").Replace("<optbreak >", "");
                    // A null result means a heading class that is not shown, and nothing is added.
                    Span span = GetSpan(paragraph);
                    if (span != null)
                    {
                        span.LineHeight = lineSpacing;
                        fs.Spans.Add(span);
                    }
                }
                else if (source.Contains("<span"))
                {
                    // Example: `class="p">In the <span class="nd">Lord</span> we trust` gives
                    // three pieces, `class="p">In the `, `class="nd">Lord` and ` we trust`, and
                    // each is styled separately by GetSpan.
                    string[] spans = source.Split(new string[] { "<span ", "</span>" }, StringSplitOptions.RemoveEmptyEntries);
                    // Keeps every styled piece so later pieces can inherit from slot 0, which
                    // holds the paragraph's own leading text.
                    Span[] newSpans = new Span[spans.Length];
                    for (int i = 0; i < spans.Length; i++)
                    {
                        newSpans[i] = GetSpan(spans[i]);
                        // If the first piece came back null, e.g. an s-prefixed heading class, no
                        // piece of this chunk is added. Otherwise only the individual null pieces
                        // are skipped.
                        if (newSpans[0] != null && newSpans[i] != null)
                        {
                            // Pieces inherit the paragraph's bold or italic through OR. For
                            // example, an nd piece (None) inside a qt paragraph (Italic) ends up
                            // italic. For i == 0 the span is ORed with itself.
                            newSpans[i].FontAttributes = newSpans[0].FontAttributes | newSpans[i].FontAttributes;
                            if (i < spans.Length - 1)
                            {
                                // GetSpan ends many classes with line breaks, so they are removed
                                // from every piece but the last to keep inline text on one line.
                                // In the example, "In the  " loses both newlines from the p
                                // branch, "LORD" has none, and " we trust " keeps its single
                                // trailing newline.
                                newSpans[i].Text = newSpans[i].Text.Replace(System.Environment.NewLine, "");
                            }
                            newSpans[i].LineHeight = lineSpacing;
                            fs.Spans.Add(newSpans[i]);
                        }
                    }
                    continue;
                }
                else
                {
                    // Chunks with no figure, data-caller, optbreak or span markup take the same
                    // single-span path as the optbreak branch.
                    Span span = GetSpan(source);
                    if (span != null)
                    {
                        span.LineHeight = lineSpacing;
                        fs.Spans.Add(span);
                    }
                }
            }

            // May hold no spans at all, for example when every chunk was a figure or a hidden
            // heading. It is never null for string input.
            return fs;
        }

        /// <summary>
        /// Maps one piece of markup to a styled Span by taking the first branch whose Contains test
        /// matches, so branch order decides the outcome. Some tests are prefix matches (class="s,
        /// class="b, class="d, class="mt1) and catch every class starting that way unless an
        /// earlier test claims it. Each branch removes only the markers it lists with Replace, and
        /// any other markup stays in the visible text. Tests search the whole piece, not just its
        /// start.
        /// </summary>
        Span GetSpan(string paragraph)
        {
            // Three spaces per indentation level. q2 to q4 prepend one to three copies, and pi to
            // pi4 prepend one to four.
            string indent = "   ";
            // Prefix match: any class beginning with s returns null, except sig and sls.
            if (paragraph.Contains("class=\"s") && !paragraph.Contains("class=\"sig\"") && !paragraph.Contains("class=\"sls\""))//Title or content title
            {
                // Hidden headings produce no text at all, unlike the blank-line class b, which
                // still outputs a line break.
                return null;
            }
            else if (paragraph.Contains("class=\"ms1\"") || paragraph.Contains("class=\"ms2\"") || paragraph.Contains("class=\"ms3\"") || paragraph.Contains("class=\"mr\""))
            {
                // ms1, ms2, ms3 and mr headings are dropped the same way.
                return null;
            }
            else if (paragraph.Contains("class=\"mt\"") || paragraph.Contains("class=\"mt1")) //Title level 1 
            {
                // Level-1 title: the largest size, bold, and closed by a newline. Both the mt and
                // mt1 markers are removed before TrimStart. Like most branches below, it chooses
                // the font family by Device.RuntimePlatform: a family name on iOS, a bundled ttf
                // file with the #Regular face on Android, and an Assets path on other platforms.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : 
                    Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 44.800,
                    FontAttributes = FontAttributes.Bold,
                    Text = paragraph.Replace("class=\"mt1\">", "").Replace("class=\"mt\">", "").TrimStart() + System.Environment.NewLine
                };
            }
            else if (paragraph.Contains("class=\"mt2\"")) //Title level 2
            {
                // Level-2 title: a smaller size in bold italic, also ending its line.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 25.600,
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"mt2\">", "").TrimStart() + System.Environment.NewLine
                };
            }
            else if (paragraph.Contains("class=\"b\"")) //Blank line
            {
                // The exact class b gives a 16-point bold span ending in a newline, so an empty
                // paragraph of this class still adds one line break. It leaves FontFamily unset.
                return new Span
                {
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    Text = paragraph.Replace("class=\"b\">", "").TrimStart() + System.Environment.NewLine
                };
            }
            else if (paragraph.Contains("class=\"b"))
            {
                // Any other class starting with b, such as bd or bdit, lands here and is bold with
                // no trailing newline, so it runs on into the next span. Only the b, bdit, bk and
                // bd markers are stripped from the text.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    Text = paragraph.Replace("class=\"b\">", "").Replace("class=\"bdit\">", "").Replace("class=\"bk\">", "").Replace("class=\"bd\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"qt\""))
            {
                // Italic quotation text. Like every inline class from here down to nd except d, it
                // adds no newline and joins the following span.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"qt\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"sig\"")) 
            {
                // sig reaches this branch only because the first test exempts it from the class="s
                // prefix rule.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"sig\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"em\""))
            {
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"em\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"it\""))
            {
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"it\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"d")) //Heading as descriptive title
            {
                // Prefix test: any class starting with d that was not matched above becomes italic
                // and ends its line, but only the exact class="d"> marker is removed from the
                // text.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"d\">", "").TrimStart() + System.Environment.NewLine
                };
            }
            else if (paragraph.Contains("class=\"cd\"")) //Descriptive title Italix, before chapter number
            {
                // class="cd" does not contain the substring class="d, so the prefix branch above
                // does not catch it, and it renders italic without a newline.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"cd\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"fr\""))
            {
                // fr and ft both render bold at body size with no line break.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    Text = paragraph.Replace("class=\"fr\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"ft\""))
            {
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    Text = paragraph.Replace("class=\"ft\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"sls\""))
            {
                // sls, like sig, escapes the class="s prefix rule only through its explicit
                // exemption in the first test.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"sls\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"tl\""))
            {
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"tl\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"bk\"")) //Book name
            {
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"bk\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"add\""))
            {
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"add\">", "").Replace("class=\"add\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"k\""))
            {
                // k is the only body-size inline class combining bold and italic.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"k\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"lit\""))
            {
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    Text = paragraph.Replace("class=\"lit\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"pn\""))
            {
                // pn is the only branch that adds an underline decoration.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    TextDecorations = TextDecorations.Underline,
                    Text = paragraph.Replace("class=\"pn\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"wj\""))
            {
                // wj and w set a fixed hex text colour but no FontAttributes. Inside a span-split
                // chunk they therefore show only the style inherited from the first piece.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    TextColor = Xamarin.Forms.Color.FromHex("#CC0000"),
                    Text = paragraph.Replace("class=\"wj\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"w\""))
            {
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    TextColor = Xamarin.Forms.Color.FromHex("#CC0000"),
                    Text = paragraph.Replace("class=\"w\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"qa\""))
            {
                // qa is a little larger than body text, at 17.6 points.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 17.6,
                    FontAttributes = FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"qa\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"qs\""))
            {
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"qs\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"qr\""))
            {
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"qr\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"r\"")) //Section reference (Psalms, Hebrews)
            {
                // r uses the smaller 14.4-point size in italics and no newline.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 14.4,
                    FontAttributes = FontAttributes.Italic,
                    Text = paragraph.Replace("class=\"r\">", "").TrimStart()
                };
            }
            else if (paragraph.Contains("class=\"nd\"")) // Like LORD
            {
                // The text is upper-cased after the marker is removed, so `class="nd">Lord`
                // becomes "LORD" at 14.4 points.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 14.4,
                    FontAttributes = FontAttributes.None,
                    Text = paragraph.Replace("class=\"nd\">", "").TrimStart().ToUpper()
                };
            }
            else if (paragraph.Contains("class=\"q1\""))
            {
                // The poetry and indent classes from here on skip TrimStart, so leading spaces
                // survive. Each ends with a space plus newline, and q1 gets no indent.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.None,
                    Text = paragraph.Replace("class=\"q1\">", "") + " " + System.Environment.NewLine
                };
            }
            else if (paragraph.Contains("class=\"q2\""))
            {
                // q2 indents once and leaves FontFamily unset.
                return new Span
                {
                    FontSize = 16,
                    FontAttributes = FontAttributes.None,
                    Text = indent + paragraph.Replace("class=\"q2\">", "") + " " + System.Environment.NewLine
                };
            }
            else if (paragraph.Contains("class=\"q3\""))
            {
                // q3 and q4 prepend two and three indents respectively.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.None,
                    Text = indent + indent + paragraph.Replace("class=\"q3\">", "") + " " + System.Environment.NewLine
                };
            }
            else if (paragraph.Contains("class=\"q4\""))
            {
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.None,
                    Text = indent + indent + indent + paragraph.Replace("class=\"q4\">", "") + " " + System.Environment.NewLine
                };
            }
            else if (paragraph.Contains("class=\"pi\""))
            {
                // Each pi test includes the closing quote, so class="pi" does not match pi2, pi3
                // or pi4. Those get two to four indents below.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.None,
                    Text = indent + paragraph.Replace("class=\"pi\">", "") + " " + System.Environment.NewLine

                };
            }
            else if (paragraph.Contains("class=\"pi2\""))
            {
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.None,
                    Text = indent + indent + paragraph.Replace("class=\"pi2\">", "") + " " + System.Environment.NewLine

                };
            }
            else if (paragraph.Contains("class=\"pi3\""))
            {
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.None,
                    Text = indent + indent + indent + paragraph.Replace("class=\"pi3\">", "") + " " + System.Environment.NewLine

                };
            }
            else if (paragraph.Contains("class=\"pi4\""))
            {
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.None,
                    Text = indent + indent + indent + indent + paragraph.Replace("class=\"pi4\">", "") + " " + System.Environment.NewLine

                };
            }
            else if (paragraph.Contains("class=\"p\""))
            {
                // A plain p paragraph ends with two newlines, leaving a blank line after it.
                // Inside a span-split chunk both are removed unless it is the last piece.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.None,
                    Text = paragraph.Replace("class=\"p\">", "") + " " + System.Environment.NewLine + System.Environment.NewLine
                };
            }
            else
            {
                // Fallback for unmatched or class-less text, including span continuation pieces.
                // It removes only the listed markers (q, m, qm2, qm3, qc, sc, cl, no) and ends
                // with a space and a newline, so any other class marker stays visible.
                return new Span
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Program OT Book" : Device.RuntimePlatform == "Android" ? "program400.ttf#Regular" : "Assets/program400.ttf#Regular",
                    FontSize = 16,
                    FontAttributes = FontAttributes.None,
                Text = paragraph.Replace("class=\"q\">", "").Replace("class=\"m\">", "").Replace("class=\"qm2\">", "").Replace("class=\"qm3\">", "").Replace("class=\"qc\">", "").Replace("class=\"q\">", "").Replace("class=\"sc\">", "").Replace("class=\"cl\">", "").Replace("class=\"no\">", "") + " " + System.Environment.NewLine
                };
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the value's string form. A null value throws NullReferenceException instead
            // of converting.
            return value.ToString();
        }
    }
}
