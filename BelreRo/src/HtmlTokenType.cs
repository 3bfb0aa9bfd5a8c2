namespace BelreRo
{
    /// <summary>
    /// Represents different types of HTML tokens used in the HTML parser.
    /// </summary>
    public enum HtmlTokenType
    {
        /// <summary>
        /// An HTML tag token.
        /// </summary>
        Tag,

        /// <summary>
        /// An HTML comment token.
        /// </summary>
        Comment,

        /// <summary>
        /// An HTML script token.
        /// </summary>
        Script,

        /// <summary>
        /// An HTML text token.
        /// </summary>
        Text
    }
}
