/*
 * Splits an HTML string into an ordered list of tokens. ParseTokens emits a Text token for the
 * characters before each '<', classifies the markup that follows as comment, script or tag, and
 * has TokenLength measure it through its closing marker. Scanning resumes at that token's end, so
 * a '<' inside a comment or script body never starts a separate token.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelreRo
{
    public class PageParser
    {
        public PageParser()
        {
        }

        public static List<HtmlToken> ParseTokens(String sHtml)
        {
            List<HtmlToken> oTokens = new List<HtmlToken>();

            HtmlToken oToken;

            // The tag name ends at the first space or '>', so "<a href=x>" yields "a".
            char[] acTagEndings = new char[] {' ', '>'};

            int iPosition = 0;
            while (iPosition < sHtml.Length)
            {   // brak tagow
                oToken = new HtmlToken();
                oToken.Begin = sHtml.IndexOf('<', iPosition);
                if (oToken.Begin == -1) {
                    break;
                }

                // For "ab<p>" at position 0, Begin is 2, so a Text token "ab" of length 2 is added
                // first.
                if (oToken.Begin > iPosition) {
                    HtmlToken oTextToken = new HtmlToken();
                    oTextToken.Type = HtmlTokenType.Text;
                    oTextToken.Begin = iPosition;
                    oTextToken.Length = oToken.Begin - iPosition;
                    oTextToken.TagName = "";
                    oTextToken.Content = sHtml.Substring(iPosition, oTextToken.Length);

                    oTokens.Add(oTextToken);
                }

                int iTagEnd = sHtml.IndexOfAny(acTagEndings, oToken.Begin);
                if (iTagEnd == -1) {
                    iTagEnd = sHtml.Length;
                }
                // Skips the '<'; lowercasing lets "<SCRIPT>" match the script case.
                oToken.TagName = sHtml.Substring(oToken.Begin + 1, iTagEnd - oToken.Begin - 1).ToLower();

                // jesli to komentarz, to wyszukujemy cala zawartosc komentarza
                if (oToken.TagName.Contains(@"!--")) {
                    // "<!--note-->" has no space, so without this its name would be "!--note--".
                    oToken.TagName = @"!--";
                }
                oToken.TagName = oToken.TagName.TrimEnd('/');

                switch (oToken.TagName)
                {
                    case @"!--":
						oToken.Type = HtmlTokenType.Comment;
						// For "<!--a-->" at 0, "-->" is found at 5, so the length is 5 + 3 - 0 =
						// 8.
						oToken.Length = TokenLength(sHtml, oToken.Begin, sHtml.IndexOf("-->", oToken.Begin), 3);
						break;
                    case @"script":
						oToken.Type = HtmlTokenType.Script;
						// 9 is the length of "</script>", which is searched case-insensitively.
						oToken.Length = TokenLength(sHtml, oToken.Begin, sHtml.IndexOf(@"</script>", oToken.Begin, StringComparison.OrdinalIgnoreCase), 9);
						break;
					default:
						// zwykly obrazek, odnosnik albo inny tag
						// szukamy zamkniecia tagu tj. znaku >
						oToken.Type = HtmlTokenType.Tag;
						oToken.Length = TokenLength(sHtml, oToken.Begin, sHtml.IndexOf('>', oToken.Begin), 1);
						break;
                }

                oToken.Content = sHtml.Substring(oToken.Begin, oToken.Length);

                oTokens.Add(oToken);

                // No end marker can start at the '<' itself, so Length is always positive and the
                // loop always advances.
                iPosition = oToken.Begin + oToken.Length;
            }

            return oTokens;
        }

        private static int TokenLength(String sHtml, int iBegin, int iEndMarker, int iMarkerLength)
        {
            // niezamkniety tag, komentarz lub skrypt siega do konca dokumentu
            if (iEndMarker == -1) {
                return sHtml.Length - iBegin;
            }
            return iEndMarker + iMarkerLength - iBegin;
        }
    }
}
