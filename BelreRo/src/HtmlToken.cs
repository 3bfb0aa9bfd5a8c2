/*
 * One parsed HTML span: offset, length, text, kind and tag name.
 */
using System;

namespace BelreRo
{
    public class HtmlToken
    {
        public int Begin;
        public int Length;

        public String Content;

        public HtmlTokenType Type;
        public String TagName;  
    }
}
