/*
 * Checks PageParser.ParseTokens, which splits HTML into Tag, Text, Comment and Script tokens, each
 * with a tag name, start offset, length and content. The tokens must cover the input from its
 * start, without gaps or overlap, up to the end of the last tag. Text after the last tag, or in a
 * string with no tags, yields no token.
 */
using System.Collections.Generic;
using BelreRo;
using Xunit;

namespace Norvevo.Tests
{
    public class PageParserTests
    {
        [Fact]
        public void TokensTileTheInputUpToTheLastTag()
        {
            // The input holds a > inside a comment and a < inside a script, neither of which may
            // end its token. It also has an upper-case SCRIPT, a self-closing br and an unclosed a
            // tag.
            string html = "<p class=x>Hi<!-- a > b --><SCRIPT>if (a < b) go();</script>tail<br/><a href";
            List<HtmlToken> tokens = PageParser.ParseTokens(html);

            Assert.Equal(new[] { HtmlTokenType.Tag, HtmlTokenType.Text, HtmlTokenType.Comment, HtmlTokenType.Script,
                HtmlTokenType.Text, HtmlTokenType.Tag, HtmlTokenType.Tag }, tokens.ConvertAll(t => t.Type).ToArray());
            // Tag names come out in lower case; a comment reports !-- and text tokens report an
            // empty name.
            Assert.Equal(new[] { "p", "", "!--", "script", "", "br", "a" }, tokens.ConvertAll(t => t.TagName).ToArray());
            Assert.Equal("<!-- a > b -->", tokens[2].Content);
            Assert.Equal("<SCRIPT>if (a < b) go();</script>", tokens[3].Content);
            // The unclosed tag runs to the end of the document.
            Assert.Equal("<a href", tokens[6].Content);

            // Each token must start where the previous one ended, and its content must equal that
            // slice of the input. The final position must reach the input's length.
            int position = 0;
            foreach (HtmlToken token in tokens)
            {
                Assert.Equal(position, token.Begin);
                Assert.Equal(html.Substring(token.Begin, token.Length), token.Content);
                position += token.Length;
            }
            Assert.Equal(html.Length, position);
        }

        [Fact]
        public void TextAfterTheLastTagIsNotEmitted()
        {
            List<HtmlToken> tokens = PageParser.ParseTokens("<b>bold");
            Assert.Single(tokens);
            Assert.Empty(PageParser.ParseTokens("no tags"));
        }
    }
}
