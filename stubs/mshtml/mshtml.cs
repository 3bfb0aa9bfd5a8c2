// Stand-in for Microsoft.mshtml, the interop assembly of the browser's HTML engine, which no
// registry serves: the interfaces the project calls, with only the members it calls.
namespace mshtml
{
    public interface IHTMLDocument3
    {
        IHTMLElement documentElement { get; }
        IHTMLElement getElementById(string v);
    }

    public interface IHTMLElement
    {
        int offsetWidth { get; }
        int offsetHeight { get; }
        void click();
    }

    public interface IHTMLElement2
    {
        IHTMLCurrentStyle currentStyle { get; }
        void doScroll(object component);
        int scrollLeft { get; }
        int scrollTop { get; }
        int scrollWidth { get; }
        int scrollHeight { get; }
        IHTMLRect getBoundingClientRect();
    }

    public interface IHTMLCurrentStyle
    {
        string visibility { get; }
        string display { get; }
        string overflow { get; }
    }

    public interface IHTMLRect
    {
        int left { get; }
        int top { get; }
        int right { get; }
        int bottom { get; }
    }

    public interface IHTMLDOMNode
    {
        IHTMLDOMNode removeChild(IHTMLDOMNode oldChild);
    }

    public interface IHTMLEventObj
    {
    }

    public interface HTMLDocument
    {
        IHTMLElement activeElement { get; }
    }

    /// <summary>
    /// The empty page that the stand-in browser in stubs/SHDocVw shows: it holds no elements.
    /// </summary>
    public class HTMLDocumentClass : IHTMLDocument3, HTMLDocument
    {
        public IHTMLElement documentElement { get { return null; } }
        public IHTMLElement activeElement { get { return null; } }

        public IHTMLElement getElementById(string v)
        {
            return null;
        }
    }

    public delegate void HTMLWindowEvents2_onbeforeunloadEventHandler(IHTMLEventObj pEvtObj);

    public interface HTMLWindowEvents2_Event
    {
        event HTMLWindowEvents2_onbeforeunloadEventHandler onbeforeunload;
    }
}
